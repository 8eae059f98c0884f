// Stand-in for AutoUpdaterDotNET. Declarations only until the "Start and screens" issue.
using System;

namespace AutoUpdaterDotNET
{
    public enum Mode { Normal, Forced, ForcedDownload }

    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
    }

    public static class AutoUpdater
    {
        public static bool Synchronous;
        public static bool Mandatory;
        public static Mode UpdateMode;
        public static bool ReportErrors;
        public static bool RunUpdateAsAdmin;
        public static bool OpenDownloadPage;
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;
        public static bool DownloadUpdate(UpdateInfoEventArgs args) => throw new NotImplementedException("Start and screens");
        public static void Start(string appCast) => throw new NotImplementedException("Start and screens");
    }
}
