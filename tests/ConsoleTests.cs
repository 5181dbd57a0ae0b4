/*
 * Runs the control console inside the test process by swapping Console.In and Console.Out, feeding
 * it scripted lines and asserting on the captured screen. Every test goes through Run, which needs
 * Main to finish within 30 seconds with exit code 0. Each script must therefore end with exit or
 * simply run out of input. The tests share the running service of the "service" collection and
 * reach it through ServiceFixture.Port.
 */
namespace AutoCopy.Tests;

/// <summary>
/// The control console run as a user runs it: lines on its standard input, its screen read back.
/// </summary>
[Collection("service")]
public class ConsoleTests(ServiceFixture service)
{
    /// <summary>
    /// Joins the lines with "\n" and adds a final newline so the last command is read whole; after
    /// that the reader reports end of input.
    /// </summary>
    private static string Run(params string[] lines)
    {
        var input = new StringReader(string.Join("\n", lines) + "\n");
        var output = new StringWriter();
        // Keeps the real console streams so the finally can put them back even when an assertion
        // fails; without that, later tests would write into this StringWriter.
        var (oldIn, oldOut) = (Console.In, Console.Out);
        Console.SetIn(input);
        Console.SetOut(output);
        try
        {
            // Main returns a task. Waiting with a timeout turns a console stuck waiting for input
            // into a failed assertion instead of a hung test run.
            var main = AutoCopyCtl.Program.Main([]);
            Assert.True(main.Wait(TimeSpan.FromSeconds(30)), "the console did not end");
            Assert.Equal(0, main.Result);
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }
        return output.ToString();
    }

    [Fact]
    public void PromptsRetryUntilTheServiceAnswers()
    {
        // Read in pairs of host and port: the port "port" is rejected, then port 1 fails to
        // connect, then the fixture's port succeeds. The asserted lines show that an empty host
        // line becomes 127.0.0.1.
        var screen = Run("", "port", "", "1", "", ServiceFixture.Port.ToString(), "exit");
        Assert.Contains("Invalid port.", screen);
        Assert.Contains("Connecting to 127.0.0.1:1... FAILED", screen);
        Assert.Contains("Please try again by entering new values.", screen);
        Assert.Contains($"Connecting to 127.0.0.1:{ServiceFixture.Port}... OK", screen);
    }

    [Fact]
    public void EndOfInputEndsTheConsole()
    {
        // Neither script ends with exit: one stops after status, the other right after a failed
        // connection. Both must still return 0 within the timeout.
        Assert.Contains("\"backendStatus\"", Run("", ServiceFixture.Port.ToString(), "status"));
        Assert.Contains("Connecting to 127.0.0.1:1... FAILED", Run("", "1"));
    }

    [Fact]
    public void HelpListsCommandsAndExplainsOne()
    {
        var screen = Run("", ServiceFixture.Port.ToString(), "help", "help getstatus", "HELP adddevice", "help nosuch", "exit");
        Assert.Contains("Primary commands: status, getdeviceviews, getconfig, setconfig, updatesettings, devices, getdevice, adddevice, updatedevice, deletedevice", screen);
        Assert.Contains("Utility commands: starttransfer, stoptransfer, wake, standby, shutdown, view, list, help, exit", screen);
        Assert.Contains("status: shows the current backend operational state (Standby, Ready, or Running).", screen);
        Assert.Contains("adddevice: adds a new device to the configuration.", screen);
        Assert.Contains("Unknown command 'nosuch'.", screen);
    }

    [Fact]
    public void CommandsListAndViewReachTheService()
    {
        // Standby is entered first so the status reply has a known value.
        service.Worker.EnterStandby();
        var screen = Run("127.0.0.1", ServiceFixture.Port.ToString(),
            "STATUS",
            "adddevice ip=127.0.0.51 Folder=\"Line 5\" Enabled=true",
            "updatesettings scantime=4 Foo=bar",
            "list",
            "view",
            "exit",
            "status");
        Assert.Contains("\"backendStatus\": \"Standby\"", screen);
        Assert.Contains("\"message\": \"Device added\"", screen);
        Assert.Contains("\"message\": \"Some settings were not applied: Unknown property: Foo\"", screen);
        Assert.Contains("| 127.0.0.51      | Line 5                           | true         |", screen);
        Assert.Contains("| 127.0.0.51      | Line 5               | (unknow)           |", screen);
        // Reads the setting from the service itself rather than the screen, which proves ScanTime
        // was applied despite the unknown Foo.
        Assert.Equal(4, service.Send("getconfig").GetProperty("config").GetProperty("ScanTime").GetInt32());
        // The status after exit must never run, so exactly one backendStatus appears on the
        // screen.
        Assert.Equal(1, screen.Split("\"backendStatus\"").Length - 1);
    }

    [Fact]
    public void FileArgumentSendsTheFileAsTheBody()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "{\"device\":{\"Ip\":\"127.0.0.52\",\"Folder\":\"from-file\"}}");
        // The asserted Folder is the file's value, so file= wins over Folder=ignored. A missing
        // file prints an ERROR line and the console goes on to exit.
        var screen = Run("", ServiceFixture.Port.ToString(), $"adddevice Folder=ignored file={file}", "getdevice Ip=127.0.0.52", "setconfig file=/no/such/file.json", "exit");
        Assert.Contains("\"Folder\": \"from-file\"", screen);
        Assert.Contains("ERROR: Could not find", screen);
    }
}
