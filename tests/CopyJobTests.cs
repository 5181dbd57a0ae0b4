using System.Net;
using AutoCopyCommon;
using AutoCopyService;
using Microsoft.Extensions.Logging.Abstractions;
using PressFtpStub;

namespace AutoCopy.Tests;

/// <summary>
/// The copy job through the service's own classes against the press stand-in on port 21 of a
/// loopback address (so these tests run as root). Each device holds JOB1/FBC12/C0034.prv (order
/// ORD1, part P1) and JOB2/FA3/C001.prv (order ORD2, part P2), both of device Press1.
/// </summary>
[Collection("service")]
public sealed class CopyJobTests(ServiceFixture service) : IDisposable
{
    /// <summary>
    /// Sample press files placed next to the test binaries.
    /// </summary>
    private static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data", "copy");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder for device trees,
    /// state files and output.
    /// </summary>
    private readonly string work = Directory.CreateTempSubdirectory("copyjob").FullName;
    private readonly List<PressFtpServer> presses = [];

    /// <summary>
    /// The first job's file comes from file1. The blank-name test passes noname.prv, whose asserted
    /// output lands under order ORD3 and part P3.
    /// </summary>
    private string Press(string ip, string file1 = "press1-ord1.prv")
    {
        var folder = Path.Combine(work, ip);
        Directory.CreateDirectory(Path.Combine(folder, "JOB1", "FBC12"));
        Directory.CreateDirectory(Path.Combine(folder, "JOB2", "FA3"));
        File.Copy(Path.Combine(Data, file1), Path.Combine(folder, "JOB1", "FBC12", "C0034.prv"));
        File.Copy(Path.Combine(Data, "press1-ord2.prv"), Path.Combine(folder, "JOB2", "FA3", "C001.prv"));
        // Log = null silences the per-command lines. The default port 21 is bound on the given
        // address, so two presses in one test need different addresses.
        var press = new PressFtpServer(IPAddress.Parse(ip), folder) { Log = null };
        press.Start();
        presses.Add(press);
        return folder;
    }

    private List<FileTransferResult> Copy(string ip, bool move, PersistentStateManager? state = null)
    {
        // With no state passed, each address gets its own state file. A second call for the same
        // address reuses that file and so remembers what was already copied.
        state ??= new PersistentStateManager(Path.Combine(work, ip + "-state.json"));
        var ftp = new LanvotroFtpService(NullLogger.Instance, state);
        // MoveFiles decides whether the remote files are deleted after copying; all output goes
        // under work/out.
        var settings = new AutoCopySettings { RootDestinationFolder = Path.Combine(work, "out"), MoveFiles = move };
        return ftp.CopyFilesFromDevice(new DeviceSettings { Ip = IPAddress.Parse(ip), Enabled = true }, settings, CancellationToken.None);
    }

    private string Out(params string[] parts) => Path.Combine([work, "out", .. parts]);

    [Fact]
    public void CopyModeKeepsTheDeviceFilesAndSkipsWhatIsCopied()
    {
        var device = Press("127.0.0.11");
        var results = Copy("127.0.0.11", move: false);
        // Sorting makes the check independent of the order in which the job visits the folders.
        Assert.Equal(["C001.prv", "C0034.prv"], results.Select(r => r.FileName).Order().ToArray());
        Assert.All(results, r => Assert.True(r.Success));

        // In copy mode the asserted names carry a code in parentheses after the part name and sit
        // under a "name - IP" folder. The move test below expects bare part names under just the
        // device name.
        var first = Out("Press1 - 127.0.0.11", "JOB1", "ORD1", "P1 (BC00120034).prv");
        Assert.True(File.Exists(first));
        Assert.True(File.Exists(Out("Press1 - 127.0.0.11", "JOB2", "ORD2", "P2 (A00003001).prv")));
        // The expected write time is a fixed value, so the copy must set it rather than keep the
        // moment of writing.
        Assert.Equal(new DateTime(2026, 12, 1, 10, 20, 30), File.GetLastWriteTime(first));
        Assert.True(File.Exists(Path.Combine(device, "JOB1", "FBC12", "C0034.prv")));

        // Second run with the same state file: every result reports no success and still only two
        // .prv files exist. Files already copied are therefore recognised and skipped.
        results = Copy("127.0.0.11", move: false);
        Assert.All(results, r => Assert.False(r.Success));
        Assert.Equal(2, Directory.GetFiles(Out(), "*.prv", SearchOption.AllDirectories).Length);
    }

    [Fact]
    public void MoveModeDeletesRemoteFilesAndEmptyGroupsAndKeepsClashingNames()
    {
        var device = Press("127.0.0.12");
        // Pre-creates P1.prv with the text "earlier" at the target path so the moved file clashes
        // with it; the result must be "P1 (1).prv", with the old file untouched.
        Directory.CreateDirectory(Out("Press1", "JOB1", "ORD1"));
        File.WriteAllText(Out("Press1", "JOB1", "ORD1", "P1.prv"), "earlier");

        Assert.All(Copy("127.0.0.12", move: true), r => Assert.True(r.Success));
        Assert.Equal("earlier", File.ReadAllText(Out("Press1", "JOB1", "ORD1", "P1.prv")));
        Assert.True(File.Exists(Out("Press1", "JOB1", "ORD1", "P1 (1).prv")));
        Assert.True(File.Exists(Out("Press1", "JOB2", "ORD2", "P2.prv")));
        Assert.False(File.Exists(Path.Combine(device, "JOB1", "FBC12", "C0034.prv")));
        // The file is gone but its folder stays after the first move run. The second run finds
        // nothing to copy and removes both emptied job folders.
        Assert.True(Directory.Exists(Path.Combine(device, "JOB1", "FBC12")));

        Assert.Empty(Copy("127.0.0.12", move: true));
        Assert.False(Directory.Exists(Path.Combine(device, "JOB1", "FBC12")));
        Assert.False(Directory.Exists(Path.Combine(device, "JOB2", "FA3")));
    }

    [Fact]
    public void BlankDeviceNameFallsBackToTheStoredNameElseTheIp()
    {
        Press("127.0.0.13", "noname.prv");
        Copy("127.0.0.13", move: false);
        Assert.True(File.Exists(Out("127.0.0.13", "JOB1", "ORD3", "P3 (BC00120034).prv")));

        Press("127.0.0.14", "noname.prv");
        var state = new PersistentStateManager(Path.Combine(work, "named-state.json"));
        state.UpdateDeviceName(IPAddress.Parse("127.0.0.14"), "Stored", DateTime.UtcNow);
        Copy("127.0.0.14", move: false, state);
        Assert.True(File.Exists(Out("Stored - 127.0.0.14", "JOB1", "ORD3", "P3 (BC00120034).prv")));
    }

    [Fact]
    public void SyncClockAsksOnceForTheDeviceClock()
    {
        var device = Press("127.0.0.15");
        var ftp = new LanvotroFtpService(NullLogger.Instance, new PersistentStateManager(Path.Combine(work, "state.json")));
        var settings = new DeviceSettings { Ip = IPAddress.Parse("127.0.0.15") };
        // The first call returns true and leaves one SET_ORA-... folder on the press, made through
        // MKD. The second call returns false, and Single proves no second folder was made.
        Assert.True(ftp.SyncClock(settings));
        Assert.False(ftp.SyncClock(settings));
        Assert.Matches(@"^SET_ORA-\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d$", Path.GetFileName(Assert.Single(Directory.GetDirectories(device, "SET_ORA*"))));
    }

    [Fact]
    public void ListingReadsMidnightAsHourZero()
    {
        var device = Press("127.0.0.18");
        File.SetLastWriteTime(Path.Combine(device, "JOB1", "FBC12", "C0034.prv"), new DateTime(2026, 12, 1, 0, 30, 0));

        var item = Assert.Single(new PressRightFTP("127.0.0.18").GetList("/JOB1/FBC12/"));
        Assert.Equal(new DateTime(2026, 12, 1, 0, 30, 0), item.ModifyDate);
    }

    private System.Text.Json.JsonElement View(string ip) =>
        service.Send("getdeviceviews").GetProperty("devices").EnumerateArray().Single(d => d.GetProperty("Ip").GetString() == ip);

    [Fact]
    public void StopTransferEndsOnlyTheCopyInProgress()
    {
        var device = Press("127.0.0.19");
        // Ten extra files make 12 in all, enough work that stoptransfer can arrive while the
        // device is still Working.
        for (int i = 35; i < 45; i++)
            File.Copy(Path.Combine(Data, "press1-ord1.prv"), Path.Combine(device, "JOB1", "FBC12", $"C00{i}.prv"));
        Directory.CreateDirectory(Out());
        service.Send("updatesettings", $"{{\"settings\":{{\"ScanTime\":1,\"MoveFiles\":false,\"RootDestinationFolder\":\"{Out()}\"}}}}");
        service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.19\",\"Enabled\":true}}");
        service.Send("starttransfer");
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            // Polls for Working for up to 60 s. If the deadline passes, the stop is sent anyway
            // and the assertions below decide.
            while (View("127.0.0.19").GetProperty("Status").GetString() != "Working" && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            Assert.Equal("Transfer stopped.", service.Send("stoptransfer").GetProperty("message").GetString());
            // A fixed pause lets the stop take effect before the status is read.
            Thread.Sleep(3000);

            Assert.Equal("OnLine", View("127.0.0.19").GetProperty("Status").GetString());
            // Fewer than the 12 files on the device reached the output, so the run ended early.
            Assert.True(Directory.GetFiles(Out(), "*.prv", SearchOption.AllDirectories).Length < 12);
        }
        finally
        {
            // Standby and deletedevice leave the shared service without this device for the other
            // tests in the collection.
            service.Send("standby");
            service.Send("deletedevice", "{\"Ip\":\"127.0.0.19\"}");
        }
    }

    [Fact]
    public void RunnerCopiesEnabledDevicesOnlyAndTheViewShowsTheCounts()
    {
        Press("127.0.0.16");
        var disabled = Press("127.0.0.17");
        service.Send("updatesettings", $"{{\"settings\":{{\"ScanTime\":1,\"MoveFiles\":false,\"RootDestinationFolder\":\"{Out()}\"}}}}");
        service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.16\",\"Enabled\":true}}");
        service.Send("adddevice", "{\"device\":{\"Ip\":\"127.0.0.17\",\"Enabled\":false}}");
        service.Send("starttransfer");
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            System.Text.Json.JsonElement view;
            do
            {
                Thread.Sleep(500);
                view = View("127.0.0.16");
            }
            while (view.GetProperty("TotalFilesCopied").GetInt64() < 2 && DateTime.UtcNow < deadline);

            Assert.Equal(2, view.GetProperty("TotalFilesCopied").GetInt64());
            // Either file may be copied last.
            Assert.Matches(@"^C00(34|1)\.prv$", view.GetProperty("LastFileCopied").GetString());
            Assert.Equal("Press1", view.GetProperty("Name").GetString());

            var off = View("127.0.0.17");
            Assert.Equal("Disabled", off.GetProperty("Status").GetString());
            Assert.Equal(0, off.GetProperty("TotalFilesCopied").GetInt64());
            // The disabled press gets no output folder and keeps its file.
            Assert.False(Directory.Exists(Out("Press1 - 127.0.0.17")));
            Assert.True(File.Exists(Path.Combine(disabled, "JOB1", "FBC12", "C0034.prv")));
        }
        finally
        {
            service.Send("standby");
            service.Send("deletedevice", "{\"Ip\":\"127.0.0.16\"}");
            service.Send("deletedevice", "{\"Ip\":\"127.0.0.17\"}");
        }
    }

    public void Dispose()
    {
        presses.ForEach(p => p.Dispose());
        Directory.Delete(work, true);
    }
}
