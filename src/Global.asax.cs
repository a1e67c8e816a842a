/*
 * Sets up the web application when it starts and releases it when it ends. Application_Start reads
 * required settings (failing fast when they are missing), builds a per-process log directory,
 * passes the main directory to Api, runs the shadow update outside debug runs, and finally creates
 * the shared Main instance. Globals holds the state the rest of the service shares: that Main
 * instance, the log directory and a cached debug flag. Application_End unhooks the shadow handler
 * and calls Globals.Shutdown, which disposes Main and the logger.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;

namespace FenmeRix
{
    using Delegates = global::MercatorUi.Delegates;
    using Main = global::MercatorUi.Main;
    using CryptorEngine = global::MercatorCryptorEngine.CryptorEngine;
    using Api = global::MercatorApi.Api;
    using System.Web.Hosting;

    public class Global : System.Web.HttpApplication
    {
        public Global()
        {
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            // These two static switches are set first, before any other Api or Main call in this
            // method.
            Api.IsWeb = true;
            CryptorEngine.UseLocalMachineStore = true;

            var mainDir = ConfigurationManager.AppSettings["mainDir"];
            if (string.IsNullOrWhiteSpace(mainDir))
            {
                throw new ApplicationException("Invalid [mainDir] in configuration file.");
            }
            // Ensures a trailing backslash so later concatenation yields a path, e.g. "C:\app"
            // becomes "C:\app\".
            mainDir += mainDir.EndsWith("\\") ? "" : "\\";
            var systemName = ConfigurationManager.AppSettings["systemName"];
            if (string.IsNullOrWhiteSpace(systemName))
            {
                throw new ApplicationException("Invalid [systemName] in configuration file.");
            }

            string logDir = null;
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["logDir"]))
            {
                logDir = ConfigurationManager.AppSettings["logDir"];
            }
            else
            {
                // With no logDir setting, logs go to the application's root folder.
                logDir = HostingEnvironment.MapPath("~/");
            }
            logDir += logDir.EndsWith(@"\") ? "" : @"\";

            // Logs are separated per host process, e.g. "D:\logs\" with process "w3wp" gives
            // "D:\logs\w3wp\"; the shadow log below stays in the parent logDir.
            Globals.LogDirectory = logDir + Process.GetCurrentProcess().ProcessName + @"\";
            if (!Directory.Exists(Globals.LogDirectory))
            {
                Directory.CreateDirectory(Globals.LogDirectory);
            }
            // Runs before the shadow update and before Main is constructed.
            Api.MainDirUpdate(mainDir, null, null, Logger.instance.Log);

            // Debug is true when the process name contains "_vs", so those runs skip the shadow
            // update.
            if (!Globals.Debug)
            {
                // The handler is attached before ShadowUpdate runs, so results raised during the
                // call get logged.
                Main.ShadowUpdated += Main_ShadowUpdated;
                Main.ShadowUpdate(mainDir, logDir + "webservice.shadow.log");
            }

            var sName = ConfigurationManager.AppSettings["sName"];
            var sUser = ConfigurationManager.AppSettings["sUser"];
            var sPwd = ConfigurationManager.AppSettings["sPwd"];

            // Created last, once the directories and Api are prepared; the sName, sUser and sPwd
            // settings are passed as read, without null checks.
            Globals.MainInstance = new Main(mainDir, sName, sUser, sPwd, new Delegates.GenericDelegateVoid1String(Logger.instance.Log));

            Logger.instance.Log("Application_Start OK");
        }

        private void Main_ShadowUpdated(Main.ShadowUpdatedEventArgs e)
        {
            // On failure the line ends with the exception message instead of "OK".
            Logger.instance.Log($"ShadowUpdated: sourceAssembly {e.SourceAssembly} {e.SourceAssemblyVersion} {e.TargetAssembly} {e.TargetAssemblyVersion} {(e.IsOK ? "OK" : e.Exception.Message)}");
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            // Code that runs when a new session is started
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.
        }

        protected void Application_End(object sender, EventArgs e)
        {
            if (!Globals.Debug)
            {
                // Mirrors the conditional subscription in Application_Start.
                Main.ShadowUpdated -= Main_ShadowUpdated;
            }
            Globals.Shutdown();
        }
    }

    public class Globals
    {
        internal static Main MainInstance;
        internal static string LogDirectory;

        /// <summary>
        /// Null until first read; the getter then computes and caches the result.
        /// </summary>
        private static bool? debug;

        public static bool Debug
        {
            get
            {
                if (debug == null)
                {
                    // Lowercased so "_VS" matches too.
                    debug = Process.GetCurrentProcess().ProcessName.ToLower().Contains("_vs");
                }

                return debug ?? false;
            }
        }

        /// <summary>
        /// Each reference is disposed and then set to null, so a second call does nothing.
        /// </summary>
        internal static void Shutdown()
        {
            if (Globals.MainInstance != null)
            {
                Globals.MainInstance.Dispose();
                Globals.MainInstance = null;
            }

            if (Logger.instance != null)
            {
                Logger.instance.Dispose();
                Logger.instance = null;
            }
        }

        internal static void LogMessage(string text)
        {
            Logger.instance.Log(text);
        }

        internal static void LogMessage(string text, string caller)
        {
            Logger.instance.Log(caller + @": " + text);
        }

        /// <summary>
        /// Prefers the X-Forwarded-For header, then REMOTE_ADDR, and returns "undefined" when both
        /// are absent; the header value is returned unparsed.
        /// </summary>
        internal static string GetClientAddress(HttpRequest request)
        {
            var userHost = request.ServerVariables[@"HTTP_X_FORWARDED_FOR"];
            if (userHost == null)
            {
                userHost = request.ServerVariables[@"REMOTE_ADDR"];
            }

            if (userHost == null)
            {
                userHost = @"undefined";
            }

            return userHost;
        }
    }
}
