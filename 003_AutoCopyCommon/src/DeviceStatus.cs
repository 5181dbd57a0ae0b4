/*
 * Status snapshot for one device: connection state, copy counters, last file, last error and time
 * of the last update. A fresh instance is NotReachable, with LastUpdate at DateTime.MinValue.
 */
using System;
using System.Net;
using System.Text.Json.Serialization;

namespace AutoCopyCommon
{
    public class DeviceStatus
    {
        [JsonInclude]
        public IPAddress IpAddress { get; set; } = IPAddress.None;
        [JsonInclude]
        public StatoDispositivo Status { get; set; } = StatoDispositivo.NotReachable;
        [JsonInclude]
        public long TotalFilesCopied { get; set; }
        [JsonInclude]
        public int LastCycleFilesCopied { get; set; }
        [JsonInclude]
        public string LastFileCopied { get; set; } = "";
        [JsonInclude]
        public string LastError { get; set; } = "";
        [JsonInclude]
        public DateTime LastUpdate { get; set; } = DateTime.MinValue;

        /// <summary>
        /// There is no parameterless constructor, so System.Text.Json deserializes through this
        /// one, matching ipAddress to IpAddress by name.
        /// </summary>
        public DeviceStatus(IPAddress ipAddress)
        {
            IpAddress = ipAddress;
        }

        public DeviceStatus Clone()
        {
            // Copies every property into a new instance. Strings and values are independent
            // afterwards, but IpAddress refers to the same object.
            return new DeviceStatus(this.IpAddress)
            {
                LastFileCopied = this.LastFileCopied,
                LastError = this.LastError,
                TotalFilesCopied = this.TotalFilesCopied,
                LastCycleFilesCopied = this.LastCycleFilesCopied,
                LastUpdate = this.LastUpdate,
                Status = this.Status
            };
        }
    }
}
