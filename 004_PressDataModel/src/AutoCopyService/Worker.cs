/*
 * Hosts the backend as a background service that owns the config, status and persistent-state
 * managers, starts the TCP control server and keeps one DeviceRunner per configured device IP. Two
 * flags, isAwake and isRunning, define the Standby, Ready and Running states that BackendStatus
 * reports, and the control commands call StartTransfer, StopTransfer, Wake and EnterStandby to
 * move between them. A two-second loop rebuilds the runner set after the config signals a device
 * change and occasionally deletes old temp files. All runners share one two-slot semaphore and
 * read isRunning through a delegate, so the flag steers them without recreating them.
 */
using AutoCopyService;
using AutoCopyCommon;
using System.Net;
using System.Text.Json;

namespace AutoCopyService;

/// <summary>
/// BackgroundService principale del backend AutoCopy.
/// Gestisce le due modalità operative (Transfer e Standby),
/// avvia il server TCP e coordina il trasferimento dei device.
/// </summary>
public class Worker : BackgroundService
{
    /// <summary>
    /// These internal members are read by TcpServerMultiClient's constructor, so they must be set
    /// before it is created.
    /// </summary>
    internal ILogger<Worker> logger { get; private set; }
    internal ConfigManager config { get; private set; }
    internal StatusManager status { get; private set; }
    internal PersistentStateManager persistentState { get; private set; }

    /// <summary>
    /// Starts as Ready even though both flags are false, and ExecuteAsync replaces it through
    /// StartTransfer or EnterStandby.
    /// </summary>
    internal BackendState BackendStatus { get; private set; } = BackendState.Ready;
    /// <summary>
    /// Stored so that StartRunners, which is called from TCP client tasks that have no host token,
    /// can pass the service token to runners; it stays default until ExecuteAsync runs.
    /// </summary>
    private CancellationToken serviceToken;

    private readonly LanvotroFtpService ftpService;
    private readonly TcpServerMultiClient tcpServer;
    /// <summary>
    /// Keyed by device IP and guarded by runnersLock, because both the main loop and TCP client
    /// tasks go through it.
    /// </summary>
    private readonly Dictionary<IPAddress, DeviceRunner> runners = [];
    /// <summary>
    /// Shared by every runner, so at most two copies run at once across all devices.
    /// </summary>
    private readonly SemaphoreSlim globalTransferSemaphore = new(2); // massimo 2 copie in parallelo
    /// <summary>
    /// isRunning true comes with isAwake true, because StartTransfer sets both and EnterStandby
    /// clears both; StopTransfer clears only isRunning.
    /// </summary>
    private bool isRunning;   // in trasferimento
    private bool isAwake;     // backend sveglio
    /// <summary>
    /// Starts true and is set from the OnDeviceChanged handler on any thread, then cleared by the
    /// main loop; volatile makes the loop see the latest write.
    /// </summary>
    private volatile bool devicesChanged = true;
    private readonly object runnersLock = new();

    /// <summary>
    /// Started at construction, so the first temp cleanup comes 30 minutes after the service
    /// starts.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _tempCleanupSw = System.Diagnostics.Stopwatch.StartNew();
    private readonly TimeSpan _tempCleanupInterval = TimeSpan.FromMinutes(30);
    private readonly TimeSpan _tempMaxAge = TimeSpan.FromHours(24);

    /// <summary>
    /// Inizializza il Worker inizializzando tutti i manager e registrando
    /// gli eventi di modifica configurazione.
    /// </summary>
    public Worker(ILogger<Worker> logger)
    {
        this.logger = logger;

        var appRoot = BackendTools.GetAppDataDir();
        // Does nothing if the folder already exists, and it makes sure the config and state files
        // have a parent folder.
        Directory.CreateDirectory(appRoot);
        var cfgPath = Path.Combine(appRoot, "config.json");
        var statePath = Path.Combine(appRoot, "persistent-state.json");

        config = new ConfigManager(cfgPath, logger);
        status = new StatusManager();
        persistentState = new PersistentStateManager(statePath, logger);
        // Created after the managers, since its constructor reads them from this instance.
        tcpServer = new TcpServerMultiClient(this);

        ftpService = new LanvotroFtpService(
            this.logger,
            persistentState
        );

        // The handler only raises a flag, and the runner set is rebuilt on the main loop within
        // about two seconds.
        config.OnDeviceChanged += () =>
        {
            devicesChanged = true;
        };
    }

    /// <summary>
    /// Avvia l’operazione asincrona in esecuzione.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        this.logger.LogInformation("SERVICE STARTED");
        serviceToken = stoppingToken;

        // Avvia il server TCP
        tcpServer.StartAsync(stoppingToken);

        // Configurazione iniziale device
        ApplyDeviceList(stoppingToken);
        // Cleared after the first build so the loop does not rebuild the same list right away.
        devicesChanged = false;

        // Avvio automatico del trasferimento
        if (config.GetAutoStartTransfer())
        {
            logger.LogInformation("Automatic transfer started.");
            StartTransfer();
        }
        else
        {
            // With both flags false, EnterStandby only refreshes BackendStatus, which turns the
            // initial Ready into Standby.
            EnterStandby();  // modalità standby
        }



        // Loop principale semplice e deterministico
        while (!stoppingToken.IsCancellationRequested)
        {
            // Aggiorna solo quando c'è un reale cambiamento
            if (devicesChanged)
            {
                // Cleared before applying, so a change signalled during ApplyDeviceList sets the
                // flag again and is handled on the next pass.
                devicesChanged = false;
                ApplyDeviceList(stoppingToken);
            }

            TryCleanupTemp();

            // The delay throws once stoppingToken is cancelled, which ends ExecuteAsync.
            await Task.Delay(2000, stoppingToken);
        }
    }

    /// <summary>
    /// Sincronizza la lista dei device configurati con quella attualmente in esecuzione.
    /// </summary>
    private void ApplyDeviceList(CancellationToken serviceToken)
    {
        // Shared with StartRunners, StopRunners and the transfer methods, so TCP commands never
        // walk the dictionary while it changes.
        lock (runnersLock)
        {
            var devicesCfg = config.GetDevices();
            var map = new Dictionary<IPAddress, DeviceSettings>();

            for (int i = 0; i < devicesCfg.Count; i++)
            {
                var d = devicesCfg[i];
                // If two configured devices share an IP, the later one wins.
                map[d.Ip] = d;
            }

            // rimuove runner per device cancellati
            var toRemove = new List<IPAddress>();

            // Removals are collected first because a Dictionary cannot be changed while it is
            // being enumerated.
            foreach (var kv in runners)
            {
                var key = kv.Key;
                if (!map.ContainsKey(key))
                {
                    toRemove.Add(key);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                var key = toRemove[i];
                runners[key].Stop();
                runners.Remove(key);
            }

            // aggiunge nuovi runner
            foreach (var kv in map)
            {
                var key = kv.Key;

                // Only IPs without a runner get a new one, and an IP that already has one keeps
                // its existing runner.
                if (!runners.ContainsKey(key))
                {
                    var settings = kv.Value;
                    var runner = new DeviceRunner(
                        settings.Ip,
                        config,
                        status,
                        ftpService,
                        () => isRunning,
                        globalTransferSemaphore,
                        logger
                    );

                    runners.Add(key, runner);

                    // In standby, new runners stay stopped until Wake or StartTransfer calls
                    // StartRunners.
                    if (isAwake)
                        runner.Start(serviceToken);
                }
            }
        }
    }

    /// <summary>
    /// Aggiorna lo stato globale del backend (standby, sveglio o trasferimento).
    /// </summary>
    private void UpdateBackendStatus()
    {
        // Transfer takes priority: running always reports Running whatever isAwake says.
        if (isRunning)
        {
            BackendStatus = BackendState.Running;
            return;
        }

        BackendStatus = isAwake ? BackendState.Ready : BackendState.Standby;
    }

    /// <summary>
    /// Avvia tutti i device runner se non già avviati.
    /// </summary>
    private void StartRunners()
    {
        lock (runnersLock)
        {
            foreach (var kv in runners)
            {
                kv.Value.Start(serviceToken);
            }
        }
    }

    /// <summary>
    /// Ferma tutti i device runner.
    /// </summary>
    private void StopRunners()
    {
        lock (runnersLock)
        {
            foreach (var kv in runners)
                kv.Value.Stop();
        }
    }

    /// <summary>
    /// Avvia il trasferimento dei file mettendo il backend in modalità attiva.
    /// </summary>
    public bool StartTransfer()
    {
        // Returns false when a transfer is already running, which the TCP reply reports as already
        // started.
        if (isRunning)
            return false;

        // Starting from standby also wakes the service.
        if (!isAwake)
            isAwake = true;

        isRunning = true;
        UpdateBackendStatus();
        StartRunners();
        return true;
    }

    /// <summary>
    /// Ferma il trasferimento in corso ma mantiene lo stato sveglio.
    /// </summary>
    public bool StopTransfer()
    {
        if (!isRunning)
            return false;

        // The flag is cleared before the runners are told, so any runner checking the delegate
        // already sees false; the runners themselves keep running because the service stays awake.
        isRunning = false;
        UpdateBackendStatus();

        lock (runnersLock)
        {
            foreach (var kv in runners)
                kv.Value.StopTransfer();
        }

        return true;
    }

    /// <summary>
    /// Porta il backend da standby a modalità sveglia.
    /// </summary>
    public bool Wake()
    {
        // Waking does not start a transfer, so isRunning stays as it was.
        if (isAwake)
            return false;

        isAwake = true;
        UpdateBackendStatus();
        StartRunners();
        return true;
    }

    /// <summary>
    /// Porta il backend in modalità standby fermando tutti i runner.
    /// </summary>
    public bool EnterStandby()
    {
        // Already in standby: only BackendStatus is refreshed, which is how startup without
        // auto-transfer reaches Standby.
        if (!isAwake && !isRunning)
        {
            UpdateBackendStatus();
            return false;
        }

        // Transfers are stopped first, then StopRunners below halts the runners themselves.
        if (isRunning)
        {
            isRunning = false;
            lock (runnersLock)
            {
                foreach (var kv in runners)
                    kv.Value.StopTransfer();
            }
        }

        isAwake = false;
        UpdateBackendStatus();
        StopRunners();
        return true;
    }

    /// <summary>
    /// Ferma tutti i runner quando il servizio viene terminato.
    /// </summary>
    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // On host shutdown every runner is stopped and the set is cleared, and base.StopAsync then
        // cancels stoppingToken and waits for ExecuteAsync.
        lock (runnersLock)
        {
            foreach (var kv in runners)
                kv.Value.Stop();

            runners.Clear();
        }

        return base.StopAsync(cancellationToken);
    }

    /// <summary>
    /// Rimuove i file temporanei ogni 30 minuti, cancellando quelli più vecchi di 24 ore.
    /// </summary>
    private void TryCleanupTemp()
    {
        // esegue solo ogni 30 minuti
        if (_tempCleanupSw.Elapsed < _tempCleanupInterval)
            return;

        // Restarted before the work, so even a failed cleanup waits another 30 minutes.
        _tempCleanupSw.Restart();

        try
        {
            string tempDir = BackendTools.GetTempDir();

            if (!Directory.Exists(tempDir))
                return;

            foreach (var file in Directory.EnumerateFiles(tempDir))
            {
                try
                {
                    // Age is based on last-write time in UTC: a file written 25 hours ago is
                    // deleted, and one written 23 hours ago is kept.
                    var age = DateTime.UtcNow - File.GetLastWriteTimeUtc(file);
                    if (age < TimeSpan.Zero)
                        continue; // file con data futura, improbabile

                    if (age > _tempMaxAge)
                    {
                        // Only files directly in the temp folder are checked, because
                        // EnumerateFiles does not look into subfolders by default.
                        File.Delete(file);
                    }
                }
                catch
                {
                    // ignorare file in uso o accessi negati
                }
            }
        }
        catch
        {
            // ignorare eventuali errori su enumeration
        }
    }
}
