/*
 * Keeps the shared per-device status list behind one lock, keyed by IP address. Readers get
 * copies, either a deep clone of the whole status or a clone of one device. Changes made by
 * callers therefore reach the shared list only through UpdateDeviceStatus or the UpdateStatus
 * overloads. GetDeviceStatus and UpdateStatus add an entry the first time an address is seen,
 * while GetDeviceState only reads.
 */
using AutoCopyCommon;

using System.Net;
namespace AutoCopyService
{
	class StatusManager
	{
		private readonly object _lock = new object();
		public Status status { get; set; } = new Status();

		public Status GetRawStatus()
		{
			lock (_lock)
			{
				return JsonHelper.DeepClone(status);
			}
		}

		public bool DeleteDeviceByIp(IPAddress ip)
		{
			lock (_lock)
			{
				// Removes every entry with a matching address and returns true if at least one was
				// removed.
				return status.Devices.RemoveAll(s => s.IpAddress.Equals(ip)) > 0;
			}
		}


		internal DeviceStatus GetDeviceStatus(IPAddress ipAddress)
		{
			lock (_lock)
			{
				var deviceStatus = status.Devices.FirstOrDefault(d => d.IpAddress.Equals(ipAddress));
				if (deviceStatus == null)
				{
					deviceStatus = new DeviceStatus(ipAddress);
					status.Devices.Add(deviceStatus);
				}
				// Returns a clone, so editing it changes nothing until it is passed back to
				// UpdateDeviceStatus.
				return deviceStatus.Clone();
			}
		}
		internal StatoDispositivo GetDeviceState(System.Net.IPAddress ip)
		{
			lock (_lock)
			{
				foreach (var device in this.status.Devices)
				{
					if (device.IpAddress.Equals(ip))
						return device.Status;
				}
				// An unknown address reports NotFound without adding an entry.
				return StatoDispositivo.NotFound;
			}
		}

		internal void UpdateDeviceStatus(DeviceStatus deviceStatus)
		{
			lock (_lock)
			{
				// Only four fields are copied onto an existing entry, and the passed object's
				// other fields are ignored; a new address stores a clone, so the caller's object
				// stays separate.
				var existing = status.Devices.FirstOrDefault(s => s.IpAddress.Equals(deviceStatus.IpAddress));
				if (existing != null)
				{
					// Aggiorna campi minimi senza riallocare l'elemento
					existing.LastError = deviceStatus.LastError;
					existing.LastFileCopied = deviceStatus.LastFileCopied;
					existing.LastUpdate = deviceStatus.LastUpdate;
					existing.Status = deviceStatus.Status;
				}
				else
				{
					status.Devices.Add(deviceStatus.Clone());
				}
			}
		}

		public void UpdateStatus(IPAddress ip, StatoDispositivo stato)
        {
			lock (_lock)
			{
				var device = GetOrCreate_NoLock(ip);
				device.Status = stato;
				device.LastUpdate = DateTime.Now;
			}
		}
		public void UpdateStatus(IPAddress ip, Action<DeviceStatus> updater)
		{
			lock (_lock)
			{
				var device = GetOrCreate_NoLock(ip);
				// The updater runs inside the lock, and LastUpdate is stamped afterwards,
				// overriding any value the updater set.
				updater(device);
				device.LastUpdate = DateTime.Now;
			}
		}
		/// <summary>
		/// The caller must already hold _lock.
		/// </summary>
		private DeviceStatus GetOrCreate_NoLock(IPAddress ip)
		{
			foreach (var d in status.Devices)
			{
				if (d.IpAddress.Equals(ip)) return d;
			}
			var nuovo = new DeviceStatus(ip);
			status.Devices.Add(nuovo);
			return nuovo;
		}
	}
}
