// Stand-in for AutoUpdaterDotNET: Start reads the update feed (<item><version/><url/></item>),
// compares its version with the program's and raises CheckForUpdateEvent; DownloadUpdate saves
// the file the feed names into the temp folder. It shows no window and runs no installer.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    public enum Mode { Normal, Forced, ForcedDownload }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        /// <summary>The version the feed offers.</summary>
        public string CurrentVersion { get; set; }
        /// <summary>The version of the running program.</summary>
        public Version InstalledVersion { get; set; }
        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        public static bool Synchronous;
        /// <summary>
        /// Mandatory, UpdateMode, ReportErrors, RunUpdateAsAdmin and OpenDownloadPage are stored
        /// but never read in this stub, while in AutoUpdater.NET they change how the update is
        /// offered, downloaded and run.
        /// </summary>
        public static bool Mandatory;
        public static Mode UpdateMode;
        public static bool ReportErrors;
        public static bool RunUpdateAsAdmin;
        public static bool OpenDownloadPage;
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Gives true once the file is saved and false on any failure, while the real
        /// DownloadUpdate gives true when the program should close so that the installer can run.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            try
            {
                using (var client = new WebClient())
                {
                    string fileName = Path.GetFileName(new Uri(args.DownloadURL).LocalPath);
                    client.DownloadFile(args.DownloadURL, Path.Combine(Path.GetTempPath(), fileName));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void Start(string appCast)
        {
            if (Synchronous) Check(appCast);
            else Task.Run(() => Check(appCast));
        }

        private static void Check(string appCast)
        {
            var args = new UpdateInfoEventArgs();
            try
            {
                using (var client = new WebClient())
                {
                    var item = XDocument.Parse(client.DownloadString(appCast)).Root.DescendantsAndSelf("item").First();
                    args.CurrentVersion = item.Element("version").Value.Trim();
                    args.DownloadURL = item.Element("url").Value.Trim();
                }
                args.InstalledVersion = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
                args.IsUpdateAvailable = new Version(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
            }
            CheckForUpdateEvent?.Invoke(args);
        }
    }
}
