/*
 * Entry point that requires an access token as the first argument and optionally takes a subdomain
 * and an installed-R flag. It then runs the RServer form's message loop until that form closes.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

using System.Windows.Forms;
using log4net;
using log4net.Config;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using RTorneLor.helper;

namespace RTorneLor
{
    class Program
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        public static string currentSubdomain;
        /// <summary>
        /// Named mutex requested with initial ownership when the class initialises; whether
        /// ownership was granted is not read here.
        /// </summary>
        static Mutex mutex = new Mutex(true, "{8F6F0AC4-B9A1-45fd-A8CF-72F04E6BDE8F}");

        [STAThread]
        static void Main(string[] args)
        {
            log.Debug("Checkin credentials");
            // Exits with code 1 before anything else starts if no argument is given or
            // Security.grantAccess rejects the first one.
            if (args == null || args.Length == 0 || !Security.grantAccess(args[0])) System.Environment.Exit(1);
            
            if(args != null && args.Length == 3){
                currentSubdomain = args[1];
                log.Debug(currentSubdomain);
                Security.subDomain = args[1];
            }
            
            // Only exactly three arguments set this; the flag is true only for 'true' in any
            // letter case.
            if(args != null && args.Length == 3) Security.useInstalledR = args[2].ToLower().Equals("true");


            try
            {

                Application.Run(new RServer());
            }
            catch
            {
                // Logs one fixed message and drops the exception details; Main then returns
                // normally.
                log.Error("Algo ocurrio. Posiblemente los puertos estan cerrados");
            }
        }
    }
}
