/*
 * Describes one monitored device: its IP address, the folder tied to it and whether it is enabled.
 * Clone returns a new instance holding the same three values.
 */
using System.Net;
using System.Text.Json.Serialization;

namespace AutoCopyCommon
{
    public class DeviceSettings
    {
        [JsonInclude]
        public IPAddress Ip { get; set; } = IPAddress.None;
        [JsonInclude]
        public string Folder { get; set; } = "";
        [JsonInclude]
        public bool Enabled { get; set; }

        public DeviceSettings Clone()
        {
            return new DeviceSettings
            {
                Ip = this.Ip,
                Folder = this.Folder,
                Enabled = this.Enabled
            };
        }
    }
}
