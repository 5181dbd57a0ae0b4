/*
 * Holds the service settings and device list in memory, loads them from a JSON file when
 * constructed and rewrites the whole file after every change. Every read and write of the live
 * settings goes through one lock, and most readers receive clones. AddOrUpdateDevice is an
 * exception because it stores the caller's instance, while the partial device updaters store an
 * edited clone. Partial updates arrive as JsonElement objects and are matched to
 * fields through case-insensitive setter tables, with GetBool accepting JSON booleans or boolean
 * text. Each successful Save raises OnDeviceChanged, whether devices or general settings changed.
 */
using AutoCopyCommon;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace AutoCopyService
{
    public class ConfigManager
    {
        private readonly string _configFile;
        private readonly ILogger? _logger;

        /// <summary>
        /// Load replaces this object wholesale; everywhere else it is changed in place under _lock.
        /// </summary>
        private AutoCopySettings Config { get; set; }

        /// <summary>
        /// Computed once per instance by CryptoUtils.ComputeSha256Hash from a fixed literal, and
        /// never changed afterwards.
        /// </summary>
        public readonly string SecretKeyHash;
        private readonly object _lock = new();

        /// <summary>
        /// Every Save that writes the file without an exception raises this, so it signals settings
        /// changes as well as device changes. Handlers run synchronously on the caller's thread,
        /// often while _lock is still held.
        /// </summary>
        public event Action? OnDeviceChanged;

        public ConfigManager(string configFileName, ILogger? logger = null)
        {
            _configFile = configFileName;
            _logger = logger;
            Config = new AutoCopySettings();
            SecretKeyHash = CryptoUtils.ComputeSha256Hash("SECRET_KEY_PLACEHOLDER");
            // Load runs before any caller can subscribe to OnDeviceChanged, so a Save triggered
            // from here raises an event that nobody receives.
            Load();
        }
        public bool DeviceExists(IPAddress ip)
        {
            lock (_lock)
            {
                // IPAddress.Equals also compares the address family, so an IPv4 address and its
                // IPv6-mapped form count as different devices.
                return Config.Devices.Any(d => d.Ip.Equals(ip));
            }
        }
        public AutoCopySettings GetRawConfig()
        {
            // The deep clone through JsonHelper lets the caller edit the result without affecting
            // the live settings, which ApplyPartialSettings relies on.
            lock (_lock) return JsonHelper.DeepClone(Config);
        }
        public void ApplyFullConfig(AutoCopySettings newConfig)
        {
            lock (_lock)
            {
                // Copying into the live object and the Save both happen inside one lock, so other
                // readers only see the new values after the file write has been attempted.
                Config.ApplyFullConfig(newConfig);
                Save();
            }
        }

        public int GetTcpControlPort() { lock (_lock) return Config.TcpControlPort; }
        public int GetScanTime() { lock (_lock) return Config.ScanTime; }
        public bool GetAutoStartTransfer() { lock (_lock) return Config.AutoStartTransfer; }
        /// <summary>
        /// Returns a new list of cloned entries, so adding, removing or editing items in the result
        /// leaves the stored list unchanged.
        /// </summary>
        public List<DeviceSettings> GetDevices()
        {
            lock (_lock)
                return [.. Config.Devices.Select(d => d.Clone())];
        }
        public void AddOrUpdateDevice(DeviceSettings device)
        {
            lock (_lock)
            {
                // evita duplicati per IP
                Config.Devices.RemoveAll(d => d.Ip.Equals(device.Ip));
                // The caller's instance itself becomes the stored entry and moves to the end of
                // the list. Later edits the caller makes to that object change the stored device
                // without a Save.
                Config.Devices.Add(device);
                Save();
            }
        }

        public bool RemoveDeviceByIp(IPAddress ip)
        {
            lock (_lock)
            {
                var removed = Config.Devices.RemoveAll(d => d.Ip.Equals(ip));
                // Save runs even when nothing matched, so the file is rewritten and
                // OnDeviceChanged fires in both cases; only the return value tells the two apart.
                Save();
                return removed > 0;
            }
        }

        public bool TryGetDeviceByIp(IPAddress ip, out DeviceSettings? device)
        {
            lock (_lock)
            {
                foreach (var d in Config.Devices)
                {
                    if (d.Ip.Equals(ip))
                    {
                        // Only the first match is returned. AddOrUpdateDevice keeps one entry per
                        // address, but Load does not remove duplicates from the file.
                        device = d.Clone();
                        return true;
                    }
                }
            }
            device = null;
            return false;
        }

        /// <summary>
        /// Unlike TryGetDeviceByIp, this clones every device before searching and then returns the
        /// matching clone or null. DeviceRunner calls it once per loop pass.
        /// </summary>
        public DeviceSettings? TryGetDevice(IPAddress ip)
        {
            var copy = GetDevices(); // snapshot con lock
            foreach (var d in copy)
            {
                if (d.Ip.Equals(ip))
                {
                    return d;
                }
            }

            return null;
        }

        public bool UpdateDevicePartial(IPAddress ip, JsonElement deviceElem, out string? message)
        {
            lock (_lock)
            {
                // Linear search for the first stored entry with this address.
                int idx = -1;
                for (int i = 0; i < Config.Devices.Count; i++)
                {
                    if (Config.Devices[i].Ip.Equals(ip))
                    {
                        idx = i;
                        break;
                    }
                }
                if (idx < 0)
                {
                    message = $"Device {ip} not found";
                    return false;
                }
                // The fields go to a clone, which replaces the stored entry only if all of them
                // apply.
                var existing = Config.Devices[idx].Clone();
                // Only these two names are writable. Lookups ignore case, so "enabled" or "FOLDER"
                // also match.
                var setters = new Dictionary<string, Action<JsonElement>>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Enabled"] = v => existing.Enabled = GetBool(v),
                    ["Folder"] = v => existing.Folder = v.GetString() ?? ""
                    // NON DeviceIndex
                    // NON esporre credenziali: se presenti nel JSON -> unknown property
                };
                // applica solo campi presenti, in modo strict per prop sconosciute
                foreach (var prop in deviceElem.EnumerateObject())
                {
                    var key = prop.Name;
                    var val = prop.Value;

                    // skip Ip (chiave)
                    if (key.Equals("Ip", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Processing stops at the first unknown or invalid field, and the stored
                    // device and the file keep their values. Example: {"Enabled":false,"Color":1}
                    // returns false with "Unknown device field: Color" and leaves the device
                    // enabled.
                    if (!setters.TryGetValue(key, out var setter))
                    {
                        message = $"Unknown device field: {key}";
                        return false; // blocca qui (siamo in lock)
                    }

                    try
                    {
                        // GetBool and GetString throw on the wrong JSON kind, for example a number
                        // for Folder, and the message then reads "Folder: invalid value (...)". A
                        // JSON null for Folder yields an empty folder.
                        setter(val);
                    }
                    catch (Exception ex)
                    {
                        message = $"{key}: invalid value ({ex.Message})";
                        return false;
                    }
                }
                // An object holding only Ip, or no properties at all, still reaches Save and
                // reports success.
                Config.Devices[idx] = existing;
                Save();
                message = "Device updated";
                return true;
            }
        }

        /// <summary>
        /// Follows the same flow as UpdateDevicePartial but recognises different field names:
        /// IpAddress is skipped, AutoDownload maps to Enabled, and DestinationFolder maps to
        /// Folder.
        /// </summary>
        public bool xxUpdateDevicePartial(IPAddress ip, JsonElement deviceElem, out string? message)
        {
            lock (_lock)
            {
                int idx = -1;
                for (int i = 0; i < Config.Devices.Count; i++)
                {
                    if (Config.Devices[i].Ip.Equals(ip))
                    {
                        idx = i;
                        break;
                    }
                }

                if (idx < 0)
                {
                    message = $"Device {ip} not found";
                    return false;
                }

                var existing = Config.Devices[idx].Clone();

                foreach (var prop in deviceElem.EnumerateObject())
                {
                    var key = prop.Name;
                    var val = prop.Value;

                    if (key.Equals("IpAddress", StringComparison.OrdinalIgnoreCase))
                        continue;

                    try
                    {
                        if (key.Equals("AutoDownload", StringComparison.OrdinalIgnoreCase))
                        {
                            existing.Enabled = GetBool(val);
                        }
                        else if (key.Equals("DestinationFolder", StringComparison.OrdinalIgnoreCase))
                        {
                            existing.Folder = val.GetString() ?? "";
                        }
                        else
                        {
                            message = $"Unknown device field: {key}";
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        message = $"{key}: invalid value ({ex.Message})";
                        return false;
                    }
                }

                Config.Devices[idx] = existing;
                Save();
                message = "Device updated";
                return true;
            }
        }
        /// <summary>
        /// Runs without the lock. A missing or blank file is replaced by one holding the current
        /// in-memory settings, which are the defaults when called from the constructor.
        /// </summary>
        public void Load()
        {
            try
            {
                if (!File.Exists(_configFile))
                {
                    Save();
                    return;
                }
                var json = File.ReadAllText(_configFile);
                if (string.IsNullOrWhiteSpace(json))
                {
                    Save();
                    return;
                }
                // A JSON literal null deserialises to null and falls back to defaults; that
                // fallback is not written back to the file.
                Config = JsonHelper.Deserialize<AutoCopySettings>(json) ?? new AutoCopySettings();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to load configuration file from {path}", _configFile);
                // After a read or parse failure, the defaults exist only in memory. The unreadable
                // file stays on disk until the next Save overwrites it.
                Config = new AutoCopySettings();
            }
        }
        public void Save()
        {
            try
            {
                var doc = JsonHelper.Serialize(Config, false);
                // Rewrites the whole file each time. Failures are logged and swallowed, so callers
                // cannot tell whether the change reached disk, and OnDeviceChanged is raised only
                // after a successful write.
                File.WriteAllText(_configFile, doc);
                OnDeviceChanged?.Invoke();
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to save configuration to {path}", _configFile);
            }
        }

        public bool ApplyPartialSettings(JsonElement settingsElem, out string? message)
        {
            // Works on a deep copy so values rejected below never reach the live settings. The
            // copy is applied only if at least one setter succeeded.
            var current = GetRawConfig();
            bool changed = false;

            var notApplied = new List<string>();

            var setters = new Dictionary<string, Action<JsonElement>>(StringComparer.OrdinalIgnoreCase)
            {
                ["RootDestinationFolder"] = v => current.RootDestinationFolder = v.GetString() ?? "",
                ["MoveFiles"] = v => current.MoveFiles = GetBool(v),
                ["TcpControlPort"] = v => current.TcpControlPort = v.GetInt32(),
                ["ScanTime"] = v => current.ScanTime = v.GetInt32(),
                ["AutoStartTransfer"] = v => current.AutoStartTransfer = GetBool(v),
            };

            // Unlike UpdateDevicePartial, every property is tried: bad or unknown ones are
            // collected and the rest still apply. Example: {"ScanTime":30,"Foo":1} sets ScanTime,
            // returns true and reports "Some settings were not applied: Unknown property: Foo".
            foreach (var prop in settingsElem.EnumerateObject())
            {
                var key = prop.Name;
                var val = prop.Value;

                // Devices: per ora lo blocco
                if (string.Equals(key, "Devices", StringComparison.OrdinalIgnoreCase))
                {
                    notApplied.Add("Devices non modificabile con updatesettings (usa adddevice/updatedevice/deletedevice).");
                    continue;
                }

                if (!setters.TryGetValue(key, out var setter))
                {
                    notApplied.Add($"Unknown property: {prop.Name}");
                    continue;
                }

                try
                {
                    // GetInt32 throws for a string such as "30" or for a number outside int range.
                    // GetBool throws for anything but a boolean or boolean text. Port and
                    // scan-time ranges are not checked here.
                    setter(val);
                    changed = true;
                }
                catch (Exception ex)
                {
                    notApplied.Add($"{prop.Name}: invalid value ({ex.Message})");
                }
            }

            // A partial-failure message replaces "Settings updated." even when changed is true, so
            // the return value, not the text, tells whether anything was applied.
            if (notApplied.Count > 0)
            {
                message = "Some settings were not applied: " + string.Join(" | ", notApplied);
            }
            else
            {
                message = changed ? "Settings updated." : "No changes applied.";
            }

            if (changed)
            {
                // ApplyFullConfig saves and raises OnDeviceChanged once, under the lock.
                ApplyFullConfig(current);
            }

            return changed;
        }

        /// <summary>
        /// Follows the same flow as ApplyPartialSettings but matches keys with a switch on the
        /// lower-cased name. It accepts two spellings for the control port, has no case for
        /// AutoStartTransfer and builds its messages in Italian.
        /// </summary>
        public bool xxApplyPartialSettings(JsonElement settingsElem, out string? message)
        {
            var current = GetRawConfig();
            bool changed = false;

            var notApplied = new List<string>();

            foreach (var prop in settingsElem.EnumerateObject())
            {
                var key = prop.Name;
                var val = prop.Value;

                try
                {
                    switch (key.ToLowerInvariant())
                    {
                        case "rootdestinationfolder":
                            current.RootDestinationFolder = val.GetString() ?? "";
                            changed = true;
                            break;

                        case "movefiles":
                            current.MoveFiles = GetBool(val);
                            changed = true;
                            break;

                        case "tcpcotrolport":
                        case "tcpcontrolport":
                            current.TcpControlPort = val.GetInt32();
                            changed = true;
                            break;

                        case "scantime":
                            current.ScanTime = val.GetInt32();
                            changed = true;
                            break;

                        case "devices":
                            // per ora lo blocco
                            notApplied.Add("Devices non modificabile con updatesettings (usa adddevice/updatedevice/deletedevice).");
                            break;

                        default:
                            notApplied.Add($"Proprietà sconosciuta: {prop.Name}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    notApplied.Add($"{prop.Name}: valore non valido ({ex.Message})");
                }
            }

            if (notApplied.Count > 0)
                message = "Alcuni campi non sono stati applicati: " + string.Join(" | ", notApplied);
            else
                message = changed ? "Impostazioni aggiornate." : "Nessuna modifica.";

            if (changed)
            {
                ApplyFullConfig(current);
            }

            return changed;
        }
        /// <summary>
        /// Accepts JSON true/false or a string that bool.TryParse reads, such as "True" or "false".
        /// Numbers like 1 and JSON null throw FormatException, which callers turn into an
        /// invalid-value message.
        /// </summary>
        private static bool GetBool(JsonElement v)
        {
            if (v.ValueKind == JsonValueKind.True) return true;
            if (v.ValueKind == JsonValueKind.False) return false;
            if (v.ValueKind == JsonValueKind.String && bool.TryParse(v.GetString(), out var b)) return b;
            throw new FormatException("Boolean atteso (true/false).");
        }
    }
}
