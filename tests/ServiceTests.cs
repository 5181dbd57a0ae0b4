/*
 * Drives each control command of the running service through the shared ServiceFixture, whose Send
 * signs a request, sends it to the Worker's control port and parses the JSON reply. Every test
 * uses the same Worker and config, so state carries over between tests. Tests that depend on the
 * power state first call EnterStandby, and each device test uses its own loopback address. The
 * last test writes raw requests by hand to check that a bad signature or an old timestamp is
 * refused.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using AutoCopyCommon;

namespace AutoCopy.Tests;

/// <summary>
/// The service's control jobs, each through a signed request to the running Worker.
/// </summary>
[Collection("service")]
public class ServiceTests(ServiceFixture service)
{
    /// <summary>
    /// Reads a string property of a reply and throws if the property is absent, so a reply missing
    /// the expected field fails the test.
    /// </summary>
    private static string Text(JsonElement reply, string name) => reply.GetProperty(name).GetString()!;

    [Fact]
    public void StatusAndGetStatusAnswerTheBackendState()
    {
        // Sets a known starting state directly on the Worker, because other tests may have left it
        // running or awake.
        service.Worker.EnterStandby();
        Assert.Equal("Standby", Text(service.Send("status"), "backendStatus"));
        Assert.Equal("Standby", Text(service.Send("getstatus"), "backendStatus"));
        Assert.Equal("1.0", Text(service.Send("status"), "version"));
    }

    [Fact]
    public void TransferAndPowerCommandsMoveTheState()
    {
        // Walks one state path in order: Standby, wake to Ready, starttransfer to Running,
        // stoptransfer back to Ready, then standby from Running. Repeating a command that is
        // already in effect gets an "already" message, not an error.
        service.Worker.EnterStandby();
        Assert.Equal("Service already in standby.", Text(service.Send("standby"), "message"));
        Assert.Equal("Service resumed.", Text(service.Send("wake"), "message"));
        Assert.Equal("Ready", Text(service.Send("getstatus"), "backendStatus"));
        Assert.Equal("Service already resumed.", Text(service.Send("wake"), "message"));
        Assert.Equal("Transfer started.", Text(service.Send("starttransfer"), "message"));
        Assert.Equal("Running", Text(service.Send("getstatus"), "backendStatus"));
        Assert.Equal("Transfer is already started.", Text(service.Send("starttransfer"), "message"));
        Assert.Equal("Transfer stopped.", Text(service.Send("stoptransfer"), "message"));
        Assert.Equal("Ready", Text(service.Send("getstatus"), "backendStatus"));
        Assert.Equal("Service in standby.", Text(service.Send("stoptransfer"), "message"));
        Assert.Equal("Transfer started.", Text(service.Send("starttransfer"), "message"));
        Assert.Equal("Service in standby.", Text(service.Send("standby"), "message"));
        Assert.Equal("Standby", Text(service.Send("getstatus"), "backendStatus"));
    }

    [Fact]
    public void GetConfigAndSetConfig()
    {
        var config = service.Send("getconfig").GetProperty("config");
        Assert.Equal(ServiceFixture.Port, config.GetProperty("TcpControlPort").GetInt32());

        // TcpControlPort stays at the fixture's port, the one every later Send connects to.
        var body = $"{{\"config\":{{\"RootDestinationFolder\":\"/tmp/setconfig\",\"MoveFiles\":true,\"TcpControlPort\":{ServiceFixture.Port},\"ScanTime\":1," +
                   "\"Devices\":[{\"Ip\":\"127.0.0.31\",\"Folder\":\"a\",\"Enabled\":false}]}}";
        Assert.Equal("Configuration updated", Text(service.Send("setconfig", body), "message"));
        config = service.Send("getconfig").GetProperty("config");
        Assert.Equal("/tmp/setconfig", Text(config, "RootDestinationFolder"));
        Assert.True(config.GetProperty("MoveFiles").GetBoolean());
        Assert.Equal("127.0.0.31", Text(config.GetProperty("Devices")[0], "Ip"));
        // A body without a config object is answered with a message and leaves the config as it
        // was.
        Assert.Equal("Missing config object", Text(service.Send("setconfig", "{}"), "message"));
    }

    [Fact]
    public void UpdateSettingsAppliesWhatItCanAndNamesTheRest()
    {
        int changes = 0;
        // Counts how often the config raises OnDeviceChanged. A valid ScanTime change must raise
        // it exactly once.
        service.Worker.config.OnDeviceChanged += () => changes++;
        var reply = service.Send("updatesettings", "{\"settings\":{\"ScanTime\":3}}");
        Assert.Equal("Settings updated.", Text(reply, "message"));
        Assert.Equal(1, changes);
        // When the only setting given has a wrongly typed value, the reply status is "error".
        Assert.Equal("error", Text(service.Send("updatesettings", "{\"settings\":{\"ScanTime\":\"x\"}}"), "status"));

        // This mix has one valid value, one wrongly typed value, one unknown name and one
        // protected list. The reply is still "ok", and its message names each rejected entry.
        reply = service.Send("updatesettings", "{\"settings\":{\"ScanTime\":2,\"MoveFiles\":7,\"Foo\":1,\"Devices\":[]}}");
        Assert.Equal("ok", Text(reply, "status"));
        var message = Text(reply, "message");
        Assert.StartsWith("Some settings were not applied: ", message);
        Assert.Contains("MoveFiles: invalid value", message);
        Assert.Contains("Unknown property: Foo", message);
        Assert.Contains("Devices non modificabile", message);
        // The valid ScanTime of 2 from the mixed request was applied despite the rejected entries.
        Assert.Equal(2, service.Send("getconfig").GetProperty("config").GetProperty("ScanTime").GetInt32());
        Assert.Equal("Missing settings object", Text(service.Send("updatesettings"), "message"));
    }

    [Fact]
    public void AddDeviceThenDevicesGetDeviceAndViews()
    {
        Assert.Equal("Device added", Text(service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.41\",\"Folder\":\"line1\",\"Enabled\":true}}"), "message"));
        // Duplicates are found by Ip alone, so a body carrying only the Ip is enough to hit the
        // check.
        Assert.Equal("Device 127.0.0.41 already exists", Text(service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.41\"}}"), "message"));
        Assert.Equal("Invalid or missing IpAddress", Text(service.Send("adddevice", "{\"device\":{\"Folder\":\"x\"}}"), "message"));
        Assert.Equal("Invalid or missing IpAddress", Text(service.Send("adddevice", "{\"device\":{\"Ip\":\"not-an-ip\"}}"), "message"));
        Assert.Equal("Missing device object", Text(service.Send("adddevice"), "message"));

        var devices = service.Send("devices").GetProperty("devices").EnumerateArray();
        Assert.Contains(devices, d => Text(d, "Ip") == "127.0.0.41" && Text(d, "Folder") == "line1" && d.GetProperty("Enabled").GetBoolean());

        var device = service.Send("getdevice", "{\"Ip\":\"127.0.0.41\"}").GetProperty("device");
        Assert.Equal("line1", Text(device, "Folder"));
        // A well-formed address that is not configured gives status "notfound". A malformed one
        // gives an "Invalid IP address" message instead.
        Assert.Equal("notfound", Text(service.Send("getdevice", "{\"Ip\":\"127.0.0.42\"}"), "status"));
        Assert.Equal("Invalid IP address", Text(service.Send("getdevice", "{\"Ip\":\"x\"}"), "message"));

        var view = service.Send("getdeviceviews").GetProperty("devices").EnumerateArray().Single(d => Text(d, "Ip") == "127.0.0.41");
        Assert.Equal("line1", Text(view, "Folder"));
        Assert.Equal(0, view.GetProperty("TotalFilesCopied").GetInt64());
        // Enum.Parse throws on an unknown name, so the view's Status must name a member of
        // StatoDispositivo.
        Assert.True(Enum.IsDefined(Enum.Parse<StatoDispositivo>(Text(view, "Status"))));
    }

    [Fact]
    public void UpdateDeviceChangesOnlyKnownFields()
    {
        service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.43\",\"Folder\":\"old\",\"Enabled\":true}}");
        // Enabled is sent as the string "false" and is stored as the boolean false.
        Assert.Equal("Device updated", Text(service.Send("updatedevice", "{\"device\":{\"Ip\":\"127.0.0.43\",\"Folder\":\"new\",\"Enabled\":\"false\"}}"), "message"));
        var device = service.Send("getdevice", "{\"Ip\":\"127.0.0.43\"}").GetProperty("device");
        Assert.Equal("new", Text(device, "Folder"));
        Assert.False(device.GetProperty("Enabled").GetBoolean());

        // One unknown field rejects the whole update, so the Folder change in the same request is
        // not applied, as the next line confirms.
        Assert.Equal("Unknown device field: Color", Text(service.Send("updatedevice", "{\"device\":{\"Ip\":\"127.0.0.43\",\"Folder\":\"lost\",\"Color\":1}}"), "message"));
        Assert.Equal("new", Text(service.Send("getdevice", "{\"Ip\":\"127.0.0.43\"}").GetProperty("device"), "Folder"));
        Assert.Equal("Device 127.0.0.44 not found", Text(service.Send("updatedevice", "{\"device\":{\"Ip\":\"127.0.0.44\"}}"), "message"));
        Assert.Equal("Missing IpAddress", Text(service.Send("updatedevice", "{\"device\":{\"Folder\":\"x\"}}"), "message"));
    }

    [Fact]
    public void DeleteDeviceRemovesItOrSaysNotFound()
    {
        service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.45\"}}");
        Assert.Equal("Device 127.0.0.45 removed", Text(service.Send("deletedevice", "{\"Ip\":\"127.0.0.45\"}"), "message"));
        Assert.Equal("notfound", Text(service.Send("deletedevice", "{\"Ip\":\"127.0.0.45\"}"), "status"));
        Assert.Equal("notfound", Text(service.Send("getdevice", "{\"Ip\":\"127.0.0.45\"}"), "status"));
        // Any command name the service does not know gets this message.
        Assert.Equal("Unknown command.", Text(service.Send("nosuchcommand"), "message"));
    }

    /// <summary>
    /// Age 0 with a fixed bogus signature tests the signature check. Age -60 with a correct
    /// signature tests the timestamp check, using a stamp 60 seconds old.
    /// </summary>
    [Theory]
    [InlineData(0, "0000")]
    [InlineData(-60, null)]
    public void BadSignatureOrOldTimestampIsRefused(int age, string? signature)
    {
        // Built by hand rather than through the fixture's client, so the signature and timestamp
        // can be chosen freely.
        var request = new Dictionary<string, object?>
        {
            ["command"] = "getstatus",
            ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + age
        };
        // The HMAC key is the SHA-256 hash of the secret, and the signed text is the serialized
        // request holding only command and timestamp, before signature is added.
        request["signature"] = signature ?? CryptoUtils.ComputeHmac(CryptoUtils.ComputeSha256Hash(ServiceFixture.Secret), JsonSerializer.Serialize(request));

        using var tcp = new TcpClient("127.0.0.1", ServiceFixture.Port);
        using var stream = tcp.GetStream();
        // A newline ends the request, and the reply is read back as a single line.
        stream.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(request) + "\n"));
        var reply = new StreamReader(stream).ReadLine()!;
        Assert.Equal("unauthorized", Text(JsonDocument.Parse(reply).RootElement, "status"));
    }
}
