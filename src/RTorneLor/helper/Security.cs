/*
 * Starts a local WCF web host by trying five configured ports in order, then scanning 7000 to
 * 19999 if none opens. It saves the chosen port back to config.xml in the user's roaming
 * application data folder. getConfiguration reads that file and XMLUtil.saveConfig writes it at
 * the same path. subDomain should be set before getHost runs, because it becomes the last segment
 * of the base address.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.ServiceModel.Description;
using endpoint;
using RTorneLor.endpoint;
using log4net;
using System.Diagnostics;
namespace RTorneLor.helper
{
    internal class Security
    {
        public static string subDomain;

        public static bool useInstalledR = false;
        /// <summary>
        /// True when the current Windows identity is in the built-in Administrators role; getHost
        /// adds a URL ACL only in that case.
        /// </summary>
        private static bool IsElevated
        {
            get
            {
                return new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against a fixed value; a null token gives false, since
        /// Equals is called on the literal.
        /// </summary>
        public static bool grantAccess(String token)
        {
            return "<ACCESS_TOKEN>".Equals(token);
        }

        public static Config getConfiguration()
        {
            // Resolves to ApplicationData\APP_NAME\config.xml; XMLUtil.saveConfig builds the same
            // path separately, so both must change together.
            string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + Constant.APP_NAME, "config.xml");
            FileInfo fileInfo = new FileInfo(configPath);
            // Creates the RTornelor folder under the roaming profile on first run, before the
            // default config is written into it.
            if (!fileInfo.Exists)
                Directory.CreateDirectory(fileInfo.Directory.FullName);
            // Seeds the file from the embedded default resource only when it is absent; an
            // existing file is left as it is.
            if (!File.Exists(configPath))
                File.WriteAllText(configPath, Properties.Resources.config);

            // Returns null when the file cannot be read or parsed.
            Config config = XMLUtil.DeserializeXMLFileToObject<Config>(configPath);

            return config;
        }

        /// <summary>
        /// Stops at the first of port1 to port5 that opens, and any exception moves on to the next
        /// port. Only if all five fail does it scan, and it throws FileNotFoundException if the
        /// scan fails too.
        /// </summary>
        public static void getHost()
        {
            bool canOpenPort = false;
            Config config = getConfiguration();
            ArrayList ports = new ArrayList();
            ports.Add(config.port1);
            ports.Add(config.port2);
            ports.Add(config.port3);
            ports.Add(config.port4);
            ports.Add(config.port5);
            for (int i = 0; i < ports.Count; i++)
            {
                try
                {
                    getHost((string)ports[i], config, true);
                    canOpenPort = true;
                    break;
                }
                catch (Exception)
                {
                    Program.log.Debug("Could not open port " + ports[i]);
                    continue;
                }
            }

            if (!canOpenPort)
            {
                if (!testAlternativePorts(config))
                {
                    Program.log.Error("Could not open alternative ports");
                    throw new FileNotFoundException("Puertos no inicializados");
                }
            }
        }

        /// <summary>
        /// Tries ports one at a time from 7000 through 19999, up to 13000 attempts, passing
        /// openPort false so no URL ACL is added.
        /// </summary>
        private static bool testAlternativePorts(Config config)
        {
            bool canOpenPort = false;
            Program.log.Debug("Trying alternative ports");
            for (int i = 7000; i < 20000; i++)
            {
                try
                {
                    getHost(i.ToString(), config, false);
                    // Recorded after getHost returns and saved again, so the next start tries it first.
                    config.port1 = i.ToString();
                    XMLUtil.saveConfig(config);
                    canOpenPort = true;
                    break;
                }
                catch (Exception)
                {
                    Program.log.Debug("Could not open alternative port " + i);
                    continue;
                }
            }

            return canOpenPort;
        }

        /// <summary>
        /// Hosts Service at Constant.LOCALHOST + port + "/" + subDomain, so port "8080" with
        /// subDomain "r" ends in 8080/r. A failed Open aborts the host and rethrows, which lets the
        /// caller try another port.
        /// </summary>
        private static WebServiceHost getHost(string port, Config config, bool openPort)
        {
            WebHttpBinding httpbinding = new WebHttpBinding();
            httpbinding.MaxReceivedMessageSize = 92949672L;
            
            if (IsElevated &&openPort)
            {
                Program.log.Debug("entrando a elevated");
                 NetAclChecker.AddAddress(Constant.ADDRESS + port + "/");
            }
            Program.log.Debug("trying " + "http://localhost:" + port + "/" + subDomain);
            WebServiceHost host = new WebServiceHost(typeof(Service),
                    new Uri[]{new Uri(Constant.LOCALHOST + port + "/" + subDomain)});
            
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IEndpoint), httpbinding, ""); 
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            debug.HttpHelpPageEnabled = false;
            Program.log.Debug("opening");
            try
            {
                host.Open();
            }
            catch
            {
                // Abort tears the host down at once instead of a graceful close, before the
                // exception propagates.
                host.Abort();
                throw;
            }
            Program.log.Debug("Port " + port + " succesfully opened");
            // currentPort records the port actually in use, kept apart from the port1 to port5
            // preferences.
            config.currentPort = port;
            XMLUtil.saveConfig(config);
            Program.log.Debug("Using " + port + " " + "http://localhost:" + port + "/" + subDomain);
            return host;
        }
    }
}
