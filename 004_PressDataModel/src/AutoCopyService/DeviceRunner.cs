/*
 * Runs one polling loop per device address. Each pass rereads the device from ConfigManager and
 * pings it every 10 seconds to set its status. When the device is enabled, transfers are allowed
 * and its status is Online, it copies the device's files under a semaphore shared with the other
 * runners. Stop cancels the whole loop, while StopTransfer cancels only the copy in progress.
 * Passes are spaced by ScanTime seconds, or by 2 seconds while the device is missing, disabled or
 * transfers are paused.
 */
using AutoCopyCommon;
using System;
using System.Net;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AutoCopyService
{
    internal sealed class DeviceRunner
    {
        private readonly IPAddress ip;
        private readonly ConfigManager config;
        private readonly StatusManager status;
        private readonly LanvotroFtpService ftpService;
        private readonly ILogger logger;

        private readonly SemaphoreSlim globalSemaphore;
        private readonly Func<bool> canTransfer;

        /// <summary>
        /// Linked to the service token passed to Start, so either a service shutdown or Stop ends
        /// the loop.
        /// </summary>
        private CancellationTokenSource? serviceCts;
        /// <summary>
        /// Exists only while CopyFilesFromDevice runs; outside that window StopTransfer does
        /// nothing.
        /// </summary>
        private CancellationTokenSource? transferCts;
        private Task? task;

        public DeviceRunner(
            IPAddress ip,
            ConfigManager config,
            StatusManager status,
            LanvotroFtpService ftpService,
            Func<bool> canTransfer,
            SemaphoreSlim globalSemaphore,
            ILogger logger)
        {
            this.ip = ip;
            this.config = config;
            this.status = status;
            this.ftpService = ftpService;
            this.globalSemaphore = globalSemaphore;
            this.canTransfer = canTransfer;
            this.logger = logger;
        }

        public void Start(CancellationToken serviceToken)
        {
            // A second Start while the loop is running is ignored. After the loop ends, a new
            // linked source and loop replace the old ones.
            if (task != null && !task.IsCompleted) return;

            serviceCts = CancellationTokenSource.CreateLinkedTokenSource(serviceToken);
            task = RunAsync(serviceCts.Token);
        }

        // stop “duro” del runner (service shutdown)
        public void Stop()
        {
            try { serviceCts?.Cancel(); } catch { }
        }

        // stop solo trasferimento
        public void StopTransfer()
        {
            try { transferCts?.Cancel(); } catch { }
        }

        private async Task RunAsync(CancellationToken token)
        {
            // ping separato dalla connect/downloaded
            var pingTimer = Stopwatch.StartNew();
            // Both stopwatches start at zero. The first ping therefore happens on the first pass
            // after 10 seconds, and the first clock sync on the first transfer after 30 minutes.
            var pingInterval = TimeSpan.FromSeconds(10);
            // Time sync ogni 30 minuti
            var timeSyncTimer = Stopwatch.StartNew();
            var timeSyncInterval = TimeSpan.FromMinutes(30);


            try
            {
                while (!token.IsCancellationRequested)
                {
                    var device = config.TryGetDevice(ip);
                    if (device == null)
                    {
                        status.UpdateStatus(ip, StatoDispositivo.Disabled);
                        await Task.Delay(2000, token);
                        continue;
                    }

                    // PING (separato dal transfer)
                    if (pingTimer.Elapsed >= pingInterval)
                    {
                        // At most one ping happens per pass, so with a ScanTime of 60 the status
                        // refreshes every 60 seconds, not every 10.
                        pingTimer.Restart();
                        bool ok = BackendTools.PingHost(device.Ip.ToString());
                        status.UpdateStatus(device.Ip, ok ? StatoDispositivo.OnLine : StatoDispositivo.NotReachable);
                    }

                    // se non enabled -> resta qui
                    if (!device.Enabled)
                    {
                        // Disabled devices are still pinged above, but their status is overwritten
                        // with Disabled on the same pass.
                        status.UpdateStatus(device.Ip, StatoDispositivo.Disabled);
                        await Task.Delay(2000, token);
                        continue;
                    }

                    // se stop services -> non entra in transfer
                    if (!canTransfer())
                    {
                        // The device status is left untouched while transfers are paused.
                        await Task.Delay(2000, token);
                        continue;
                    }

                    var currentState = status.GetDeviceState(device.Ip);

                    // TRANSFER (una sola volta per state Online)
                    if (currentState == StatoDispositivo.OnLine)
                    {
                        // The semaphore is shared by every runner, so its count caps how many
                        // devices copy at once. If the token is cancelled while waiting, no slot
                        // is taken and the finally below is never reached.
                        await globalSemaphore.WaitAsync(token);
                        try
                        {
                            // Settings are re-read for each transfer, so changes take effect on
                            // the next copy.
                            var settings = config.GetRawConfig();
                            status.UpdateStatus(device.Ip, StatoDispositivo.Working);

                            if (timeSyncTimer.Elapsed >= timeSyncInterval)
                            {
                                timeSyncTimer.Restart();
                                ftpService.SyncClock(device);
                            }

                            transferCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                            List<FileTransferResult> results;
                            try
                            {
                                // If the copy throws, the exception leaves the loop. A service stop
                                // ends the runner as a normal stop, and any other exception ends it
                                // with Error.
                                results = ftpService.CopyFilesFromDevice(device, settings, transferCts.Token);
                            }
                            catch (OperationCanceledException) when (!token.IsCancellationRequested)
                            {
                                // StopTransfer cancels only this copy; the loop goes on.
                                results = new List<FileTransferResult>();
                            }
                            finally
                            {
                                transferCts.Dispose();
                                transferCts = null;
                            }

                            // The pass is recorded on the device's status: files copied in it, the
                            // running total and the last file copied.
                            var copied = results.Where(r => r.Success).ToList();
                            status.UpdateStatus(device.Ip, s =>
                            {
                                s.LastCycleFilesCopied = copied.Count;
                                s.TotalFilesCopied += copied.Count;
                                if (copied.Count > 0)
                                    s.LastFileCopied = copied[^1].FileName;
                            });

                            // Status goes back to Online, so the next pass copies again unless a
                            // ping has marked the device Offline in the meantime.
                            status.UpdateStatus(device.Ip, StatoDispositivo.OnLine);
                        }
                        finally
                        {
                            globalSemaphore.Release();
                        }
                    }

                    // ScanTime is read on every pass. A value of 0 loops without waiting, and a
                    // negative value makes Task.Delay throw, which ends the runner with Error.
                    await Task.Delay(TimeSpan.FromSeconds(config.GetScanTime()), token);
                }
            }
            catch (OperationCanceledException)
            {
                // stop normale
                status.UpdateStatus(ip, StatoDispositivo.Disabled);
            }
            catch (Exception ex)
            {
                status.UpdateStatus(ip, StatoDispositivo.Error);
                logger.LogError(ex, "Device runner for {ip} stopped due to an error", ip);
            }
        }
    }
}
