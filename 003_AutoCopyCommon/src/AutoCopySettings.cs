/*
 * Holds the service's top-level settings (destination root, move or copy, auto-start, control
 * port, scan time and the device list), with defaults that apply when a field is missing from the
 * JSON. ApplyFullConfig overwrites every setting in place from another instance.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace AutoCopyCommon
{
    public class AutoCopySettings
    {
        [JsonInclude]
        public string RootDestinationFolder { get; set; } = "";
        [JsonInclude]
        public bool MoveFiles { get; set; } = true;
        [JsonInclude]
        public bool AutoStartTransfer { get; set; } = false;
        public const int defaultTcpPort = 50010;
        [JsonInclude]
        public int TcpControlPort { get; set; } = defaultTcpPort;
        [JsonInclude]
        public int ScanTime { get; set; } = 10;
        [JsonInclude]
        public List<DeviceSettings> Devices { get; set; } = new();

        public void ApplyFullConfig(AutoCopySettings newConfig)
        {
            RootDestinationFolder = newConfig.RootDestinationFolder;
            MoveFiles = newConfig.MoveFiles;
            ScanTime = newConfig.ScanTime;
            TcpControlPort = newConfig.TcpControlPort;
            AutoStartTransfer = newConfig.AutoStartTransfer;
            // The incoming list is taken by reference, not copied. A null list becomes an empty
            // one, so Devices is never left null.
            Devices = newConfig.Devices ?? new();
        }
    }
}
