/*
 * Owns the single embedded R engine for the process. The first GetInstance call runs SetupPath,
 * which prepends R's binary folder from the registry to PATH and sets R_HOME on macOS and Unix,
 * and only then asks RDotNet for its engine. Later calls return the same object. The class also
 * offers a zip extractor that writes entries under a target folder.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using RDotNet;
using RTorneLor.helper;
using System;
using System.Data;
using System.IO;
using System.Management;

namespace RTorneLor.rengine
{
    class RCore
    {

        private REngine engine;

        private static RCore rCore;

        private object valueInstalledR;

        private string rInstalledPath;
        private string newPath;
        /// <summary>
        /// A pointer size of 8 bytes means a 64-bit process, which selects bin\x64 over bin\i386.
        /// </summary>
        private bool is64bit = IsX64Process();

        public static RCore GetInstance() {

            if (rCore == null)
                rCore = new RCore();

            return rCore;
        }

        /// <summary>
        /// SetupPath runs first so that the adjusted PATH and R_HOME are already in place when
        /// RDotNet creates its engine.
        /// </summary>
        private RCore() {
            SetupPath();
            engine = RDotNet.REngine.GetInstance();
        }

        public REngine Engine{
            get { return engine; }
            set { engine = value; }
        }

        private static bool IsX64Process()
        {
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Reads zip entries one by one and writes each under outFolder, creating folders as
        /// needed. Entries whose names end in '/' only get their folder created.
        /// </summary>
        public void UnzipFromStream(Stream zipStream, string outFolder)
        {

            ZipInputStream zipInputStream = new ZipInputStream(zipStream);
            ZipEntry zipEntry = zipInputStream.GetNextEntry();
            while (zipEntry != null)
            {
                String entryFileName = zipEntry.Name;

                byte[] buffer = new byte[4096];
                String fullZipToPath = Path.Combine(outFolder, entryFileName);
                // Rejects any entry whose full path does not start with outFolder plus a
                // separator. With outFolder C:\out, 'a/b.txt' becomes C:\out\a\b.txt and passes,
                // while '..\x.txt' resolves to C:\x.txt and throws, which also stops extraction of
                // later entries.
                if (!Path.GetFullPath(fullZipToPath).StartsWith(Path.GetFullPath(outFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    throw new IOException("Zip entry outside the target folder: " + entryFileName);
                string directoryName = Path.GetDirectoryName(fullZipToPath);
                if (directoryName.Length > 0)
                    Directory.CreateDirectory(directoryName);
                if (!entryFileName.EndsWith("/"))
                {
                    // Unzip file in buffered chunks. This is just as fast as unpacking
                    // to a buffer the full size of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipInputStream, streamWriter, buffer);

                    }
                }
                zipEntry = zipInputStream.GetNextEntry();

            }


        }

        /// <summary>
        /// Reads InstallPath under HKLM\SOFTWARE\R-core\R and prepends bin\x64 or bin\i386 to PATH,
        /// falling back to i386 when the chosen folder is missing. For example, C:\R in a 64-bit
        /// process gives C:\R\bin\x64;old PATH.
        /// </summary>
        private void SetupPath()
        {
            try
            {

                bool seeking = true;
                var path = Environment.GetEnvironmentVariable("PATH");

                RegistryKey myKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\R-core\R\");
                if (myKey != null)
                {
                    valueInstalledR = myKey.GetValue("InstallPath");
                    myKey.Close();
                    Directory.Exists(valueInstalledR.ToString());
                    newPath = "";
                    if (is64bit)
                        rInstalledPath = valueInstalledR + "\\bin\\x64";
                    else
                        rInstalledPath = valueInstalledR + "\\bin\\i386";
                }

                if (!Directory.Exists(rInstalledPath))
                {
                    rInstalledPath = valueInstalledR + "\\bin\\i386";
                    if (!Directory.Exists(rInstalledPath))
                        seeking = false;
                }

                if (seeking)
                {
                    newPath = string.Format("{0}{1}{2}", rInstalledPath, Path.PathSeparator, path);
                    Environment.SetEnvironmentVariable("PATH", newPath);
                }

                string rHome = "";
                var p = Environment.OSVersion.Platform;

                // Windows leaves R_HOME unset, macOS and Unix get fixed install locations, and any
                // other platform throws into the catch below.
                switch (p)
                {
                    case PlatformID.Win32NT:
                        break;
                    case PlatformID.MacOSX:
                        rHome = @"/Library/Frameworks/R.framework/Resources";
                        break;
                    case PlatformID.Unix:
                        rHome = "/usr/lib/R";
                        break;
                    default:
                        throw new System.NotSupportedException(p.ToString());
                }

                if (!string.IsNullOrEmpty(rHome))
                    Environment.SetEnvironmentVariable("R_HOME", rHome);
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so construction continues and RDotNet starts
                // with whatever environment is in place.
                Program.log.Error("Could not set up the R path", e);
            }



        }
    }
}
