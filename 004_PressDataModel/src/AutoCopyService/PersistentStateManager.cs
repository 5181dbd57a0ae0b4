/*
 * Keeps a name for each device address together with the UTC time that name was reported, stored
 * as JSON and loaded once at construction. Updates are accepted only when they carry a newer
 * timestamp and a different name. Each accepted change rewrites the file while the lock is still
 * held. Readers get an empty string for unknown or unnamed addresses.
 */
using AutoCopyCommon;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
namespace AutoCopyService
{
    public class AutoCopyPersistentState
    {
        public List<PersistentDeviceState> Devices { get; set; } = [];
    }

    /// <summary>
    /// Gestore dello stato persistente di AutoCopy (per dispositivo).
    /// Salva/carica un JSON con nome + timestamp del nome per IP.
    /// </summary>
    public sealed class PersistentStateManager
    {
        private readonly string _stateFile;
        private readonly ILogger? _logger;
        private readonly object _lock = new();
        /// <summary>
        /// Only Load replaces this object; afterwards it is changed under _lock.
        /// </summary>
        private AutoCopyPersistentState state = new();

        public PersistentStateManager(string stateFile, ILogger? logger = null)
        {
            _stateFile = stateFile;
            _logger = logger;
            Load();
        }

        public string GetDeviceName(IPAddress ip)
        {
            lock (_lock)
            {
                var dev = state.Devices.FirstOrDefault(d => d.IpAddress.Equals(ip));

                // Se non esiste o non ha un nome valido → return ""
                if (dev == null || string.IsNullOrWhiteSpace(dev.Name))
                    return "";

                // Ritorna il nome così com'è (anche se contiene "-"),
                // perché il client deve usare ciò che il device gli comunica
                return dev.Name;
            }
        }

        public bool UpdateDeviceName(IPAddress ip, string name, DateTime nameTimestampUtc)
        {
            // Null, empty or whitespace-only names are refused at once. Below, a Local time is
            // converted to UTC, while an Unspecified one is relabelled as UTC without shifting its
            // value.
            if (string.IsNullOrWhiteSpace(name)) return false;

            // garantiamo UTC (evita confronti fra kind diversi)
            if (nameTimestampUtc.Kind == DateTimeKind.Local)
                nameTimestampUtc = nameTimestampUtc.ToUniversalTime();
            else if (nameTimestampUtc.Kind == DateTimeKind.Unspecified)
                nameTimestampUtc = DateTime.SpecifyKind(nameTimestampUtc, DateTimeKind.Utc);

            var normalized = name.Trim();
            var changed = false;

            lock (_lock)
            {
                var dev = state.Devices.FirstOrDefault(d => d.IpAddress.Equals(ip));
                if (dev == null)
                {
                    state.Devices.Add(new PersistentDeviceState
                    {
                        IpAddress = ip,
                        Name = normalized,
                        NameTimestampUtc = nameTimestampUtc
                    });
                    changed = true;
                }
                else
                {
                    // A stored entry with no timestamp compares as DateTime.MinValue, so any later
                    // timestamp replaces its name.
                    var current = dev.NameTimestampUtc ?? DateTime.MinValue;
                    // Example: with "A" stored at 10:00 UTC, "B" at 09:00 is ignored and "B" at
                    // 11:00 replaces it. "A" at 11:00 changes nothing, not even the stored
                    // timestamp.
                    if (nameTimestampUtc > current && !string.Equals(dev.Name, normalized, StringComparison.Ordinal))
                    {
                        dev.Name = normalized;
                        dev.NameTimestampUtc = nameTimestampUtc;
                        changed = true;
                    }
                }

                if (changed)
                    Save();

                return changed;
            }
        }

        private void Load()
        {
            try
            {
                // A missing or blank file leaves the state empty. Unlike ConfigManager, no file is
                // created until the first accepted update.
                if (!File.Exists(_stateFile))
                    return;

                var json = File.ReadAllText(_stateFile);
                if (string.IsNullOrWhiteSpace(json))
                    return;

                state = JsonHelper.Deserialize<AutoCopyPersistentState>(json) ?? new AutoCopyPersistentState();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error loading persistent state from {path}", _stateFile);
                // After a failed read, the state starts empty in memory, and the bad file is
                // overwritten by the next accepted update.
                state = new AutoCopyPersistentState();
            }
        }

        private void Save()
        {
            try
            {
                var doc = JsonHelper.Serialize(state, false);
                // Write failures are only logged, so UpdateDeviceName still returns true and the
                // in-memory state keeps the change.
                File.WriteAllText(_stateFile, doc);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error saving persistent state to {path}", _stateFile);
            }
        }
    }
}
