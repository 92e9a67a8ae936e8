/*
 * Test helper that points the program's config folder at a fresh temporary directory and writes a
 * config.xml with five consecutive ports. It opens a host through Security and returns the port
 * the configuration then reports. It posts JSON with a token to that host and returns status, body
 * and headers, including for error statuses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using RTorneLor.helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTorneLor.Tests
{
    /// <summary>
    /// Runs the tests against a private config folder, opens hosts through Security.getHost and
    /// posts JSON to them as a caller of the program would.
    /// </summary>
    internal static class Web
    {
        /// <summary>
        /// Default token appended to every request body unless the caller passes another.
        /// </summary>
        public const string Token = "<ACCESS_TOKEN>";

        static Web()
        {
            // Runs before any member of Web is used, so OpenHost and the program read config from
            // an empty folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        }

        public static string NewFolder()
        {
            // A new GUID under the temp path gives each call its own folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>Writes a config.xml whose port1..port5 start at firstPort, opens the host and returns the port it saved.</summary>
        public static int OpenHost(int firstPort)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "RTornelor", "config.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // For example, firstPort 9000 writes port1..port5 as 9000 through 9004.
            XMLUtil.SerializeObject(new Config
            {
                port1 = firstPort.ToString(), port2 = (firstPort + 1).ToString(), port3 = (firstPort + 2).ToString(),
                port4 = (firstPort + 3).ToString(), port5 = (firstPort + 4).ToString()
            }, file);
            Security.getHost();
            // Reads currentPort back from the configuration rather than returning firstPort.
            return int.Parse(Security.getConfiguration().currentPort);
        }

        /// <summary>Posts {fields, "token": token} to http://localhost:port/path.</summary>
        public static (HttpStatusCode Status, string Body, WebHeaderCollection Headers) Call(int port, string path, string fields, string token = Token)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://localhost:" + port + "/" + path);
            request.Method = "POST";
            request.ContentType = "application/json";
            // No proxy, so the request goes straight to localhost.
            request.Proxy = null;
            // Fields "\"a\":1" give {"a":1,"token":"…"}, and empty fields give {"token":"…"}.
            // Values are inserted without escaping.
            byte[] body = Encoding.UTF8.GetBytes("{" + fields + (fields.Length > 0 ? "," : "") + "\"token\":\"" + token + "\"}");
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd(), response.Headers);
        }
    }
}
