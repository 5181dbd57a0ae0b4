/*
 * Runs a line-based JSON control channel over TCP for the Worker passed to the constructor,
 * borrowing its config, status and persistent-state managers and its logger. A background task
 * accepts connections, and each client gets its own task that reads one command per line and
 * writes one JSON reply per line. Every request must pass ValidateAuth, an HMAC signature plus a
 * 30-second timestamp window, before HandleRequest dispatches it. Commands either edit
 * configuration and device state or call the Worker's StartTransfer, StopTransfer, Wake and
 * EnterStandby. All replies pass through CreateResponse, which adds a version field.
 */
using AutoCopyCommon;
using CallaNo;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AutoCopyService
{
    /// <summary>
    /// Gestisce uno o più client TCP di controllo backend.
    /// Accetta comandi autenticati, esegue le operazioni e restituisce risposte JSON.
    /// </summary>
    internal class TcpServerMultiClient
    {
        /// <summary>
        /// Taken from the Worker in the constructor, so device and settings commands act on the
        /// same configuration the Worker uses to build its runners.
        /// </summary>
        private readonly ConfigManager config;
        /// <summary>
        /// Shared with the Worker; deletedevice clears entries here, and CreaListaDeviceViewModel
        /// reads device states from it.
        /// </summary>
        private readonly StatusManager status;
        private readonly PersistentStateManager persistentState;
        private readonly ILogger _logger;

        /// <summary>
        /// Read once in the constructor, so a later change to the control port in the configuration
        /// does not move a listener that is already running.
        /// </summary>
        private readonly int tcpPort;
        private readonly Worker worker;

        /// <summary>
        /// Inizializza il server TCP multiclient.
        /// </summary>
        public TcpServerMultiClient(Worker worker)
        {
            // The Worker must already have its managers and logger set before it passes itself
            // here, because they are copied into fields at once; the Worker's constructor creates
            // them before calling this.
            this.worker = worker;
            status = worker.status;
            config = worker.config;
            persistentState = worker.persistentState;
            _logger = worker.logger;

            tcpPort = config.GetTcpControlPort();
        }

        /// <summary>
        /// Avvia il server TCP in un thread dedicato.
        /// </summary>
        public void StartAsync(CancellationToken token)
        {
            // The accept loop runs on a thread-pool task and this method returns at once, with no
            // task handed back to the caller; if the token is already cancelled, Task.Run never
            // starts the loop.
            Task.Run(() =>
            {
                // IPAddress.Any binds the port on every local interface.
                var listener = new TcpListener(IPAddress.Any, tcpPort);
                listener.Start();
                _logger.LogInformation($"Listening on port {tcpPort}");

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // AcceptTcpClient blocks until a connection arrives, so polling Pending()
                        // with 100 ms sleeps lets the loop see cancellation within about 100 ms.
                        if (!listener.Pending())
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        var client = listener.AcceptTcpClient();
                        // Each client runs on its own task that is never awaited, so a slow or
                        // idle client does not hold up new connections.
                        Task.Run(() => HandleClient(client, token));
                    }
                    catch (Exception ex)
                    {
                        // A failed accept is only logged, and the loop goes on to the next
                        // iteration.
                        _logger.LogError(ex, "Error accepting incoming connection");
                    }
                }

                // Reached only after cancellation is seen, and it releases the port.
                listener.Stop();
            }, token);
        }

        /// <summary>
        /// Gestisce la comunicazione con un client TCP connesso.
        /// </summary>
        private void HandleClient(TcpClient client, CancellationToken token)
        {
            // The address text is used only for log lines and as the client name passed to
            // HandleRequest; "sconosciuto" is the fallback when the address chain yields null.
            var clientIp = ((IPEndPoint)client.Client.RemoteEndPoint!)?.Address.ToString() ?? "sconosciuto";
            _logger.LogDebug("New client connected from {ip}", clientIp);

            using var stream = client.GetStream();
            using var reader = new StreamReader(stream, Encoding.UTF8);
            // AutoFlush pushes each reply line onto the socket as soon as it is written, so the
            // client gets one answer per command without waiting for a buffer to fill.
            using var writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };

            try
            {
                // Connected reflects the socket state after the last I/O, so a peer that closes
                // the connection is actually noticed through the null from ReadLine.
                while (!token.IsCancellationRequested && client.Connected)
                {
                    // Each command must end with a newline, and a null result means the peer
                    // closed the stream.
                    var json = reader.ReadLine();
                    if (json == null) break;

                    // Requests on one connection are handled strictly in order, and every line
                    // gets a reply because HandleRequest turns its own exceptions into error
                    // responses.
                    string response = HandleRequest(json, clientIp);
                    writer.WriteLine(response);
                }
            }
            catch (Exception ex)
            {
                // I/O failures such as a reset connection end the session here instead of reaching
                // the accept loop.
                _logger.LogError(ex, "Error during communication with client {ip}", clientIp);
            }
            finally
            {
                _logger.LogDebug("Client disconnected from {ip}", clientIp);
                // Runs however the loop ended, whether by end of stream, cancellation or error.
                client.Close();
            }
        }

        /// <summary>
        /// Esegue il parsing della richiesta JSON e costruisce la risposta.
        /// </summary>
        private string HandleRequest(string json, string? clientName)
        {
            try
            {
                // Malformed JSON throws here and ends in the catch below as an error reply that
                // carries the parser's message.
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // Authentication comes before reading the command, so an unsigned request gets
                // only "unauthorized" and learns nothing about its command.
                if (!ValidateAuth(root))
                {
                    _logger.LogWarning("Authentication failed for client {client}", clientName);
                    return CreateResponse(new { status = "unauthorized" });
                }

                // A missing "command" throws KeyNotFoundException, and a non-string value throws
                // InvalidOperationException, so both become error replies; a JSON null gives null,
                // which falls to the default branch as an unknown command.
                string command = root.GetProperty("command").GetString()!;
                _logger.LogDebug("Command received from {client}: {command}", clientName, command);
                // Lowercasing makes command names case-insensitive, so "StartTransfer" and
                // "starttransfer" match the same case; property names such as "Ip" are still
                // matched case-sensitively.
                command = command?.ToLowerInvariant();

                switch (command)
                {
                    case ComandiBackend.Status:
                    case ComandiBackend.GetStatus:
                        // This reply has no status field; it carries only the Worker's current
                        // BackendStatus.
                        return CreateResponse(new { backendStatus = worker.BackendStatus });

                    case ComandiBackend.GetDeviceViews:
                        // Merges configured devices with their live status and persistent names;
                        // see CreaListaDeviceViewModel.
                        return CreateResponse(new { devices = CreaListaDeviceViewModel() });

                    case ComandiBackend.GetConfig:
                        return CreateResponse(new { status = "ok", config = config.GetRawConfig() });

                    case ComandiBackend.SetConfig:
                        if (!root.TryGetProperty("config", out var configEl))
                            return CreateResponse(new { status = "error", message = "Missing config object" });

                        // A null result is answered as "Invalid config" and nothing is applied.
                        var newConfig = JsonHelper.Deserialize<AutoCopySettings>(configEl);
                        if (newConfig is null)
                            return CreateResponse(new { status = "error", message = "Invalid config" });

                        config.ApplyFullConfig(newConfig);
                        return CreateResponse(new { status = "ok", message = "Configuration updated" });

                    case ComandiBackend.Devices:
                        return CreateResponse(new { status = "ok", devices = config.GetDevices() });

                    case ComandiBackend.UpdateSettings:
                        // Partial updates expect their fields inside a "settings" object.
                        if (!root.TryGetProperty("settings", out var jsonSettings))
                            return CreateResponse(new { status = "error", message = "Missing settings object" });

                        bool applied = config.ApplyPartialSettings(jsonSettings, out var message);
                        return CreateResponse(new { status = applied ? "ok" : "error", message = message });

                    case ComandiBackend.GetDevice:
                        // getdevice and deletedevice read "Ip" at the top level, while
                        // updatedevice reads it inside the "device" object.
                        if (!root.TryGetProperty("Ip", out var gdIpEl))
                            return CreateResponse(new { status = "error", message = "Missing IP address" });

                        // A JSON null gives a null string, which TryParse rejects; a non-string
                        // value throws in GetString and comes back as an error reply.
                        if (!IPAddress.TryParse(gdIpEl.GetString(), out var gdIp))
                            return CreateResponse(new { status = "error", message = "Invalid IP address" });

                        var gdDev = config.GetDevices().FirstOrDefault(d => d.Ip.Equals(gdIp));
                        if (gdDev == null)
                            return CreateResponse(new { status = "notfound", message = $"Dispositivo con IP {gdIp} non trovato." });

                        return CreateResponse(new { status = "ok", device = gdDev });

                    case ComandiBackend.AddDevice:
                        // Attendo un oggetto DeviceSettings completo
                        if (!root.TryGetProperty("device", out var deviceEl))
                            return CreateResponse(new { status = "error", message = "Missing device object" });

                        var newDevice = JsonHelper.Deserialize<DeviceSettings>(deviceEl);
                        if (newDevice is null)
                            return CreateResponse(new { status = "error", message = "Invalid device" });

                        if (
                             newDevice.Ip == null || newDevice.Ip.Equals(IPAddress.None) || newDevice.Ip.Equals(IPAddress.Any) ||
                             newDevice.Ip.Equals(IPAddress.Broadcast))
                        {
                            return CreateResponse(new { status = "error", message = "Invalid or missing IpAddress" });
                        }

                        // Adding an IP that is already configured is refused; changes to an
                        // existing device go through updatedevice.
                        if (config.DeviceExists(newDevice.Ip))
                            return CreateResponse(new { status = "error", message = $"Device {newDevice.Ip} already exists" });

                        // Because of the existence check above, this call only ever adds here and
                        // never updates.
                        config.AddOrUpdateDevice(newDevice);
                        return CreateResponse(new { status = "ok", message = "Device added" });

                    case ComandiBackend.UpdateDevice:
                        if (!root.TryGetProperty("device", out var upDevEl))
                            return CreateResponse(new { status = "error", message = "Missing device object" });

                        if (!upDevEl.TryGetProperty("Ip", out var upIpEl))
                            return CreateResponse(new { status = "error", message = "Missing IpAddress" });

                        // A numeric "Ip" makes GetString throw and yields an error reply, while a
                        // JSON null yields null and the "Invalid IpAddress" branch.
                        var upIpString = upIpEl.GetString();
                        if (string.IsNullOrWhiteSpace(upIpString)
                            || !System.Net.IPAddress.TryParse(upIpString, out var upIp)
                            || upIp.Equals(System.Net.IPAddress.None)
                            || upIp.Equals(System.Net.IPAddress.Any)
                            || upIp.Equals(System.Net.IPAddress.Broadcast))
                        {
                            return CreateResponse(new { status = "error", message = "Invalid IpAddress" });
                        }

                        // Updates never create devices, so an unknown IP stops here before
                        // UpdateDevicePartial is called.
                        if (!config.DeviceExists(upIp))
                            return CreateResponse(new { status = "error", message = $"Device {upIp} not found" });

                        // Applica modifiche HOT-PATH senza riavvio
                        if (!config.UpdateDevicePartial(upIp, upDevEl, out var updError))
                            return CreateResponse(new { status = "error", message = updError });

                        // On success, the text that UpdateDevicePartial put in updError is sent
                        // back as the message.
                        return CreateResponse(new { status = "ok", message = updError });

                    case ComandiBackend.DeleteDevice:
                        if (!root.TryGetProperty("Ip", out var deleteidEl))
                            return CreateResponse(new { status = "error", message = "Missing IP address" });

                        if (!IPAddress.TryParse(deleteidEl.GetString(), out var deleteIp))
                            return CreateResponse(new { status = "error", message = "Invalid IP address" });

                        // The reply's ok or notfound comes only from this configuration result.
                        bool deleted = config.RemoveDeviceByIp(deleteIp);

                        // ESegue la rimozione dello stato dispositivo dallo StatusManager
                        status.DeleteDeviceByIp(deleteIp);

                        return CreateResponse(new
                        {
                            status = deleted ? "ok" : "notfound",
                            message = deleted ? $"Device {deleteIp} removed" : $"Device '{deleteIp}' not found"
                        });

                    case ComandiBackend.StartTransfer:
                        // Returns false when a transfer is already running; both outcomes reply
                        // "ok" and differ only in the message.
                        bool transferStarted = worker.StartTransfer();
                        if (transferStarted)
                        {
                            _logger.LogInformation("StartTransfer command executed: transfer started.");
                            return CreateResponse(new { status = "ok", message = "Transfer started." });
                        }
                        else
                        {
                            return CreateResponse(new { status = "ok", message = "Transfer is already started." });
                        }

                    case ComandiBackend.StopTransfer:
                        // Returns false when no transfer was running.
                        bool transferStopped = worker.StopTransfer();
                        if (transferStopped)
                        {
                            _logger.LogInformation("StopTransfer command executed: transfer stopped.");
                            return CreateResponse(new { status = "ok", message = "Transfer stopped." });
                        }
                        else
                        {
                            return CreateResponse(new { status = "ok", message = "Service in standby." });
                        }

                    case ComandiBackend.Wake:
                        // Returns false when the service was already awake.
                        bool woke = worker.Wake();
                        if (woke)
                        {
                            _logger.LogInformation("Wake command executed: service is now awake.");
                            return CreateResponse(new { status = "ok", message = "Service resumed." });
                        }
                        else
                        {
                            return CreateResponse(new { status = "ok", message = "Service already resumed." });
                        }

                    case ComandiBackend.Standby:
                        // Returns false when the service was neither awake nor transferring.
                        bool entered = worker.EnterStandby();
                        if (entered)
                        {
                            _logger.LogInformation("Standby command executed: service is now in standby.");
                            return CreateResponse(new { status = "ok", message = "Service in standby." });
                        }
                        else
                        {
                            return CreateResponse(new { status = "ok", message = "Service already in standby." });
                        }

                    case ComandiBackend.Shutdown:
                        // UserInteractive is false under a Windows service, so shutdown only takes
                        // effect when the backend runs as a console process.
                        if (!Environment.UserInteractive)
                        {
                            _logger.LogInformation("Shutdown command ignored because the backend is running as a Windows service.");
                            return CreateResponse(new { status = "ignored", message = "Service not stopped." });
                        }
                        // The exit runs on another task after a short pause so the reply returned
                        // just below can be written to the client before the process ends.
                        _ = Task.Run(() =>
                        {
                            Thread.Sleep(100); // per far partire la risposta
                            Environment.Exit(0);
                        });
                        return CreateResponse(new { status = "ok", message = "Back-end arrestato" });

                    default:
                        return CreateResponse(new { status = "error", message = "Unknown command." });
                }
            }
            catch (Exception ex)
            {
                // Any failure while handling, such as bad JSON, a missing command or a wrong value
                // kind, becomes an error reply that carries the exception text, and the connection
                // stays open.
                _logger.LogError(ex, $"Internal errore HandleRequest: " + ex.Message);
                return CreateResponse(new { status = "error", message = ex.Message });
            }
        }

        /// <summary>
        /// Costruisce una risposta JSON con il numero di versione.
        /// </summary>
        private string CreateResponse(object payload)
        {
            // The payload, usually an anonymous object, is serialized and parsed again so its
            // properties can be walked generically and merged after the version field.
            string json = JsonHelper.Serialize(payload, indented: false);
            using var payloadDoc = JsonDocument.Parse(json);

            // "version" is written first; a payload property with the same name would overwrite it
            // through the indexer below.
            var responseNode = new JsonObject
            {
                ["version"] = "1.0"
            };

            // Copia tutte le proprietà del payload nel nodo JSON
            foreach (var prop in payloadDoc.RootElement.EnumerateObject())
            {
                // Each value is rebuilt from its raw text into a separate node, so nothing refers
                // to payloadDoc after it is disposed; a JSON null value parses to a null node and
                // stays null.
                responseNode[prop.Name] = JsonNode.Parse(prop.Value.GetRawText());
            }

            return responseNode.ToJsonString();
        }

        /// <summary>
        /// Valida un comando ricevuto in base a timestamp e firma HMAC.
        /// </summary>
        private bool ValidateAuth(JsonElement doc)
        {
            // The root is round-tripped into a dictionary so the signature entry can be removed
            // and the rest signed; a non-object root throws here and is answered as an error, not
            // as "unauthorized".
            var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(doc.GetRawText());
            if (dict == null) return false;

            if (!dict.TryGetValue("signature", out var sigEl))
                return false;

            // A JSON null signature becomes an empty string, which does not match the computed
            // value; a non-string one throws.
            string signature = sigEl.GetString() ?? "";
            dict.Remove("signature");

            // The timestamp must be a JSON integer of Unix seconds; a fractional number fails
            // here, and a string value makes TryGetInt64 throw.
            if (!dict.TryGetValue("timestamp", out var tsEl) || !tsEl.TryGetInt64(out var ts))
                return false;

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The window is 30 seconds either way: with now = 1000, ts = 965 gives 35 and is
            // rejected, while ts = 1030 gives 30 and passes.
            if (Math.Abs(now - ts) > 30)
                return false;

            // The signature covers the compact re-serialization of every other property, including
            // command, timestamp and any payload, so none can be changed without a mismatch; the
            // client must sign the identical text.
            string normalized = JsonSerializer.Serialize(dict);
            // Keyed with config.SecretKeyHash, so clients need the matching key material.
            string expected = CryptoUtils.ComputeHmac(config.SecretKeyHash, normalized);

            // This is a plain ordinal string comparison, so the client's signature text must match
            // ComputeHmac's output exactly, including letter case.
            return expected == signature;
        }

        /// <summary>
        /// Builds one view entry per configured device, so devices that exist only in the status
        /// list are left out.
        /// </summary>
        private List<DeviceStatusModel> CreaListaDeviceViewModel()
        {
            var devicesConfig = config.GetRawConfig().Devices;
            var devicesStatus = status.GetRawStatus().Devices;

            // costruiamo un DeviceViewModel per ogni device configurato
            var viewModels = new List<DeviceStatusModel>();

            foreach (var device in devicesConfig)
            {
                // trova lo stato corrispondente in LocalStatus
                DeviceStatus? deviceStatus = null;
                // Linear search by address value, where the first status with the same IP wins.
                foreach (var ds in devicesStatus)
                {
                    if (ds.IpAddress.Equals(device.Ip))
                    {
                        deviceStatus = ds;
                        break;
                    }
                }

                // se non abbiamo ancora uno stato (ad esempio primo avvio), creiamo uno stub
                if (deviceStatus == null)
                {
                    // A default-status stub keeps the list complete for devices that have no
                    // runtime status yet.
                    deviceStatus = new DeviceStatus(device.Ip);
                }

                // ricava nome persistente
                string name = persistentState.GetDeviceName(device.Ip);

                var vm = new DeviceStatusModel
                {
                    Name = name,          // ← PersistentStateManager
                    Folder = device.Folder,      // ← ConfigManager
                    Ip = device.Ip.ToString(),      // ← ConfigManager
                    Status = deviceStatus.Status,   // ← StatusManager
                    TotalFilesCopied = deviceStatus.TotalFilesCopied,
                    LastFileCopied = deviceStatus.LastFileCopied,
                };

                viewModels.Add(vm);
            }
            return viewModels;
        }
    }
}
