/*
 * Device data kept across runs: the IP address, a name and the UTC time that name was set, which
 * stays null until assigned.
 */
using System;
using System.Net;
using System.Text.Json.Serialization;

namespace AutoCopyCommon
{
    public class PersistentDeviceState
    {
        [JsonInclude]
        public IPAddress IpAddress { get; set; } = IPAddress.None;
        [JsonInclude]
        public string Name { get; set; } = "";
        [JsonInclude]
        public DateTime? NameTimestampUtc { get; set; } = null;
    }
}
