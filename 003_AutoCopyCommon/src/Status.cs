/*
 * Wraps per-device statuses in one object; the list starts empty.
 */
using System.Collections.Generic;

namespace AutoCopyCommon
{

    /// <summary>
    /// Stato aggregato di tutti i device monitorati.
    /// </summary>
    public class Status
    {
        public List<DeviceStatus> Devices { get; set; } = new();

    }
}
