/*
 * Starts RTorneLor.exe under mono as a separate process, with XDG_CONFIG_HOME pointed at a fresh
 * folder so each run reads and writes its own config. A missing or wrong token argument must end
 * the process with exit code 1. The right token, followed here by sub and true, must serve on port
 * 8080 under the sub path, record that port in RTornelor/config.xml, and keep running until close
 * is posted. The port tests call Web.OpenHost directly and occupy ports with TcpListener to see
 * where the host falls back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace RTorneLor.Tests
{
    /// <summary>The program as it is started, and the ports it opens.</summary>
    public class StartTests
    {
        private static Process Start(string arguments, string configHome)
        {
            // The path to RTorneLor.exe is quoted so a folder name with spaces stays one argument;
            // arguments are appended as given, so callers quote any value that needs it, as the
            // token test does.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RTorneLor.exe") + "\" " + arguments) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;
            return Process.Start(start);
        }

        [Fact]
        public void MissingOrWrongTokenExitsWithCode1()
        {
            foreach (string arguments in new[] { "", "wrong" })
                using (Process program = Start(arguments, Web.NewFolder()))
                {
                    // A program that keeps running fails this assertion after thirty seconds
                    // instead of hanging the test.
                    Assert.True(program.WaitForExit(30000));
                    Assert.Equal(1, program.ExitCode);
                }
        }

        [Fact]
        public void TokenStartsTheServiceOnTheFirstConfiguredPortUntilClosed()
        {
            string configHome = Web.NewFolder();
            using (Process program = Start("\"" + Web.Token + "\" sub true", configHome))
            {
                HttpStatusCode status = 0;
                // Polls up to 60 times at half-second intervals, about 30 seconds in all, while
                // the program starts; a refused connection throws WebException and is simply
                // retried.
                for (int i = 0; i < 60 && status != HttpStatusCode.OK; i++)
                {
                    Thread.Sleep(500);
                    try { status = Web.Call(8080, "sub/getWorkingDirectory", "").Status; }
                    catch (WebException) { }
                }
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Contains("<currentPort>8080</currentPort>", File.ReadAllText(Path.Combine(configHome, "RTornelor", "config.xml")));

                // A WebException from close is ignored; the check that counts is that the process
                // exits within ten seconds.
                try { Web.Call(8080, "sub/close", ""); }
                catch (WebException) { }
                Assert.True(program.WaitForExit(10000));
            }
        }

        [Fact]
        public void BusyConfiguredPortFallsToTheNextOne()
        {
            // Occupying 20080 makes OpenHost(20080) take the next port, 20081.
            TcpListener busy = new TcpListener(IPAddress.Any, 20080);
            busy.Start();
            try
            {
                int port = Web.OpenHost(20080);
                Assert.Equal(20081, port);
                Assert.Equal(HttpStatusCode.OK, Web.Call(port, "getWorkingDirectory", "").Status);
            }
            finally
            {
                busy.Stop();
            }
        }

        [Fact]
        public void AllConfiguredPortsBusyFallsToTheAlternativeRange()
        {
            // Five listeners fill ports 20085 to 20089, so OpenHost(20085) is expected to pick a
            // port in the 7000 to 19999 range instead.
            TcpListener[] busy = new TcpListener[5];
            for (int i = 0; i < busy.Length; i++)
                (busy[i] = new TcpListener(IPAddress.Any, 20085 + i)).Start();
            try
            {
                int port = Web.OpenHost(20085);
                Assert.InRange(port, 7000, 19999);
                Assert.Equal(HttpStatusCode.OK, Web.Call(port, "getWorkingDirectory", "").Status);
            }
            finally
            {
                foreach (TcpListener listener in busy)
                    listener.Stop();
            }
        }
    }
}
