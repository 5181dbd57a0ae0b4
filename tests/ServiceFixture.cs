using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using AutoCopyCtl;
using AutoCopyService;
using Microsoft.Extensions.Logging.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoCopy.Tests;

/// <summary>
/// Starts the copy service's Worker as the host does, on a test control port, over a fresh
/// config.json and persistent-state.json in the service's own data folder (so the tests run as
/// root, as CI does). Requests are signed by the console's client with the console's secret.
/// </summary>
public sealed class ServiceFixture : IDisposable
{
    public const int Port = 50110;
    public static readonly string Secret = (string)typeof(AutoCopyTcpClient).Assembly.GetType("AutoCopyCtl.Program")!
        .GetField("Secret", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    public Worker Worker { get; }
    private readonly CancellationTokenSource cts = new();
    private readonly AutoCopyTcpClient client = new(Secret);
    // The machine's own service files, put back when the tests end.
    private readonly string[] files = [Path.Combine(BackendTools.GetAppDataDir(), "config.json"), Path.Combine(BackendTools.GetAppDataDir(), "persistent-state.json")];
    private readonly Dictionary<string, string?> saved;

    public ServiceFixture()
    {
        Directory.CreateDirectory(BackendTools.GetAppDataDir());
        saved = files.ToDictionary(f => f, f => File.Exists(f) ? File.ReadAllText(f) : null);
        File.WriteAllText(files[0], $"{{\"TcpControlPort\":{Port},\"ScanTime\":1,\"MoveFiles\":false}}");
        File.Delete(files[1]);

        Worker = new Worker(NullLogger<Worker>.Instance);
        Worker.StartAsync(cts.Token).Wait();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException("The service did not listen on its control port.");
    }

    public JsonElement Send(string command, string? body = null)
    {
        JsonElement? element = body == null ? null : JsonDocument.Parse(body).RootElement;
        var reply = client.SendAsync("127.0.0.1", Port, command, element).Result;
        return JsonDocument.Parse(reply).RootElement;
    }

    public void Dispose()
    {
        Worker.StopAsync(CancellationToken.None).Wait();
        cts.Cancel();
        Thread.Sleep(300);
        foreach (var (file, text) in saved)
        {
            if (text == null)
                File.Delete(file);
            else
                File.WriteAllText(file, text);
        }
    }
}

[CollectionDefinition("service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
