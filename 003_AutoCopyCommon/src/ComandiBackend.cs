/*
 * Command names for the control interface, as lowercase string constants. They fall into status
 * queries, configuration and device management, transfer start and stop, and power commands (wake,
 * standby, shutdown).
 */
namespace AutoCopyCommon
{
    /// <summary>
    /// Comandi accettati da AutoCopy.
    /// </summary>
    public static class ComandiBackend
    {
        public const string Status = "status";
        public const string GetStatus = "getstatus";
        public const string GetDeviceViews = "getdeviceviews";

        public const string GetConfig = "getconfig";
        public const string SetConfig = "setconfig";
        public const string UpdateSettings = "updatesettings";
        public const string Devices = "devices";
        public const string GetDevice = "getdevice";
        public const string AddDevice = "adddevice";
        public const string UpdateDevice = "updatedevice";
        public const string DeleteDevice = "deletedevice";

        public const string StartTransfer = "starttransfer";
        public const string StopTransfer = "stoptransfer";

        public const string Wake = "wake";
        public const string Standby = "standby";
        public const string Shutdown = "shutdown";
    }
}
