/*
 * Registers HTTP.sys URL reservations and listen addresses for a URL prefix by starting netsh once
 * per rule. AddAddress derives the port from the prefix and resolves three account names. It then
 * runs three 'http add urlacl' commands, followed by two 'http add iplisten' commands with
 * loopback first, each through runProcess.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Net;
using System.Net.NetworkInformation;

public static class NetAclChecker
{
    public static void AddAddress(string address)
    {
        AddAddress(address, Environment.UserDomainName, Environment.UserName);
    }

    private static void AddAddress(string address, string domain, string user)
    {
        // Prefixes containing quotes or whitespace are ignored silently, because the text is
        // pasted unquoted into the netsh arguments.
        if (address != null && address.IndexOfAny(new[] { '"', ' ', '\t', '\r', '\n' }) >= 0) return;

        string localIp = getLocalIp();
        var portAndPath = address.Replace("http://+:", "");
        var port = portAndPath.Replace("/", "");
        // Name of the well-known world SID as the local system translates it.
        var account = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).ToString();


        string myDomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

        string strCmd1 = string.Format("http add urlacl url={0} user={1}", address, account);
        string ipListenLocalIp = string.Format("http add iplisten ipaddress=" + localIp + ":" + port);
        string ipListenLoopback = string.Format("http add iplisten ipaddress=127.0.0.1:" + port);

        string account2 = myDomainName + "\\" + account;
        string strCmd2 = string.Format("http add urlacl url={0} user={1}", address, account2);

        // Quoted because the account name contains a space and goes into a single argument string.
        string account3 = "\"NT AUTHORITY\\NETWORKSERVICE\"";
        string strCmd3 = string.Format("http add urlacl url={0} user={1}", address, account3);

        runProcess(strCmd1);
        runProcess(strCmd2);
        runProcess(strCmd3);

        runProcess(ipListenLoopback);
        runProcess(ipListenLocalIp);
    }

    private static void runProcess(string cmdCommand)
    {
        ProcessStartInfo psi = new ProcessStartInfo("netsh", cmdCommand);
        // Because UseShellExecute is on, the runas verb asks Windows to start netsh elevated.
        psi.Verb = "runas";
        psi.CreateNoWindow = true;
        psi.WindowStyle = ProcessWindowStyle.Hidden;
        psi.UseShellExecute = true;

        Process proc = Process.Start(psi);
        // Releases the handle without waiting for netsh to exit, so its outcome is not checked
        // here.
        proc.Close();
    }

    public static string getLocalIp()
    {
        string hostName = Dns.GetHostName();
        IPHostEntry hostEntry = Dns.GetHostByName(hostName);
        IPAddress[] addresses = hostEntry.AddressList;
        // Returns the first address the host entry lists, whatever its address family.
        return addresses[0].ToString();
    }
}
