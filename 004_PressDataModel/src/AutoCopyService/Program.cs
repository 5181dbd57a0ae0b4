/*
 * Starts the copy service as a hosted Windows service and allows only one instance machine-wide
 * through a named mutex in the Global namespace. It logs to a debug file provider and, on Windows,
 * to the Application event log, registers Worker as the hosted service and blocks in host.Run
 * until the service stops. Duplicate launches and start-up failures go straight to the event log
 * through SafeWriteEventLog, which never throws.
 */
using System.Diagnostics;

namespace AutoCopyService
{
	public class Program
	{
		public static void Main(string[] args)
		{
			// The using declaration holds the mutex for all of Main, so ownership lasts until the
			// host stops; isNew is false when another process already created it.
			using var mutex = new Mutex(true, @"Global\LanvotroAutoCopyServer", out bool isNew);
			if (!isNew)
			{
				if (OperatingSystem.IsWindows())
				{
					SafeWriteEventLog("AutoCopyService è già in esecuzione.", EventLogEntryType.Information);
				}
				return;
			}

			try
			{
				var builder = Host.CreateApplicationBuilder(args);

				// Base logging: host lifetime messages only from Warning up.
				builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Warning);

				// Lets Debug entries reach the file provider, which a general Information minimum
				// would otherwise drop.
				builder.Logging.AddFilter<DebugFileLoggerProvider>(null, LogLevel.Debug);
				builder.Logging.AddProvider(new DebugFileLoggerProvider());

				// Configura come Windows Service
				builder.Services.AddWindowsService(options =>
				{
					options.ServiceName = "Lanvotro AutoCopy";
				});

				// Abilita event log se su Windows
				if (OperatingSystem.IsWindows())
				{
					// The event log receives Information and above only, so Debug output goes to
					// the file alone.
					builder.Logging.AddFilter<Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>(null, LogLevel.Information);
					builder.Logging.AddEventLog(settings =>
					{
						if (OperatingSystem.IsWindows())
						{
							settings.SourceName = "Lanvotro AutoCopy";
						}
					});

					// Registra le opzioni di logging
					Microsoft.Extensions.Logging.Configuration.LoggerProviderOptions.RegisterProviderOptions<Microsoft.Extensions.Logging.EventLog.EventLogSettings, Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>(builder.Services);
				}

				// Registra il Worker
				builder.Services.AddHostedService<Worker>();

				var host = builder.Build();
				host.Run();
			}
			catch (Exception ex)
			{
				if (OperatingSystem.IsWindows())
				{
					SafeWriteEventLog($"ERRORE GRAVE all'avvio: {ex}", EventLogEntryType.Error);
				}
				// Rethrows after logging, so the process still ends with the original exception.
				throw;
			}
		}

		private static void SafeWriteEventLog(string message, EventLogEntryType type)
        {
			try
			{
				if(!OperatingSystem.IsWindows()) return;
                using (var eventLog = new EventLog("Application") { Source = "Lanvotro AutoCopy" })
				{
                    eventLog.WriteEntry(message, type);
                }
			}
			catch
			{
				// Ignora: non vogliamo che sia il logging a crashare
			}
			return;
        }
	}
}
