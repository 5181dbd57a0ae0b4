/*
 * Runs an interactive operator console: it asks for a host and port and retries until a getstatus
 * request succeeds, then reads command lines until exit. Main handles the local words help, list
 * and view itself. list and view fetch device data and render fixed-width tables, and view also
 * computes per-device new-file counts from totals kept in a static dictionary across calls. Any
 * other line goes through ParseCommandLine, which splits the command word from Key=Value pairs,
 * normalizes names, types the values and wraps them into a JSON body. The reply is then printed
 * indented when it is JSON. All state is static and lives for the whole process.
 */
using AutoCopyCommon;
using ApiCommands = AutoCopyCommon.ComandiBackend;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace AutoCopyCtl;

/// <summary>
/// Shape of the getdeviceviews reply read by PrintDeviceViewTable; both properties are nullable, so
/// a reply without devices prints a message instead of a table.
/// </summary>
internal sealed class DeviceViewResponse
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("devices")]
    public List<DeviceStatusModel>? Devices { get; set; }
}

/// <summary>
/// Shape of the devices reply read by PrintDevicesConfigTable; Version and Status are printed under
/// the table only when they are not blank.
/// </summary>
internal sealed class DevicesConfigResponse
{
    [JsonPropertyName("version")]
    public string? Version { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("devices")]
    public List<DeviceSettings>? Devices { get; set; }
}


/// <summary>
/// Holds the entry point, the parsers that turn a typed line into a command name and JSON body, and
/// the table renderers; every member is static.
/// </summary>
internal static class Program
{
    private const string Secret = "SECRET_KEY_PLACEHOLDER";
    private const string ViewCommand = "view";
    private const string ListCommand = "list";
    private const string HelpCommand = "help";
    private const string ExitCommand = "exit";

    /// <summary>
    /// Used only for the device-view reply: property names match in any case, and enum values may
    /// arrive written as their names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };

    /// <summary>
    /// Used by TryPrettyJson to re-emit any reply with indentation.
    /// </summary>
    private static readonly JsonSerializerOptions JsonPrettyOpts = new()
    {
        WriteIndented = true
    };

    public static async Task<int> Main(string[] args)
    {
        Console.WriteLine("AutoCopy Control Console");
        Console.WriteLine("-----------------------");

        // One client is created up front; host and port are passed again on every SendAsync call.
        var client = new AutoCopyTcpClient(Secret);
        var host = "";
        var port = 0;

        // Prompt for host and port with default values, and validate connection before proceeding
        while (true)
        {
            Console.Write("Host [127.0.0.1]: ");
            host = Console.ReadLine();
            // End of input ends the console instead of retrying the default host and port forever.
            if (host == null) return 0;
            // A blank answer falls back to the default shown in brackets; the same happens for the
            // port below.
            if (string.IsNullOrWhiteSpace(host)) host = "127.0.0.1";
            Console.Write($"Port [{AutoCopySettings.defaultTcpPort}]: ");
            var ps = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(ps)) ps = AutoCopySettings.defaultTcpPort.ToString();
            // A non-numeric port restarts the loop, so the host is asked for again too.
            if (!int.TryParse(ps, out port))
            {
                Console.WriteLine("Invalid port.");
                continue;
            }
            Console.Write($"Connecting to {host}:{port}... ");
            try
            {
                // getstatus serves as a connectivity probe: its reply is discarded, and only the
                // absence of an exception counts as success.
                await client.SendAsync(host, port, ApiCommands.GetStatus);
                Console.WriteLine("OK");
                break;
            }
            catch (Exception ex)
            {
                Console.WriteLine("FAILED");
                Console.WriteLine("Error: " + ex.Message);
                Console.WriteLine("Please try again by entering new values.\n");
                continue;
            }
        }
        
        Console.WriteLine();
        Console.WriteLine($"Enter a command ({HelpCommand} for command list, {HelpCommand} <command> for details, {ExitCommand} to quit)");
        Console.WriteLine();

        while (true)
        {
            Console.Write("> ");
            var line = Console.ReadLine();
            // End of input ends the console as exit does.
            if (line == null) break;
            if (string.IsNullOrWhiteSpace(line)) continue;
            // The local words are matched against the whole untrimmed line, ignoring case only; a
            // line with extra spaces around a word does not take these branches.
            if (line.Equals(ExitCommand, StringComparison.OrdinalIgnoreCase)) break;

            if (line.Equals(HelpCommand, StringComparison.OrdinalIgnoreCase))
            {
                PrintInteractiveCommands();
                continue;
            }

            if (line.StartsWith("help ", StringComparison.OrdinalIgnoreCase))
            {
                // Slicing past "help " (HelpCommand.Length + 1 = 5 characters) leaves the
                // argument: "HELP adddevice" gives "adddevice". StartsWith ignores case, so the
                // prefix may be typed in any case.
                PrintInteractiveCommandHelp(line[(HelpCommand.Length + 1)..].Trim());
                continue;
            }

            if (line.Equals(ListCommand, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // list sends the backend "devices" command; network and deserialization
                    // failures both land in the catch, and the loop continues.
                    var listJson = await client.SendAsync(host, port, ApiCommands.Devices);
                    PrintDevicesConfigTable(listJson);
                    continue;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR: " + ex.Message);
                    continue;
                }
            }

            if (line.Equals(ViewCommand, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // view sends "getdeviceviews"; each successful call also updates the per-IP
                    // totals behind the new-file column.
                    var viewJson = await client.SendAsync(host, port, ApiCommands.GetDeviceViews);
                    PrintDeviceViewTable(viewJson);
                    continue;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR: " + ex.Message);
                    continue;
                }
            }

            try
            {
                // Every other line is parsed locally; errors from parsing, reading a file=
                // argument or the request itself are printed, and the loop continues.
                ParseCommandLine(line, out var command, out var body);
                var resp = await client.SendAsync(host, port, command, body);
                PrintJsonPrettyOrRaw(resp);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + ex.Message);
            }
        }

        return 0;
    }

    /// <summary>
    /// Prints the reply indented when it is valid JSON, otherwise exactly as received.
    /// </summary>
    private static void PrintJsonPrettyOrRaw(string text)
    {
        if (TryPrettyJson(text, out var pretty))
        {
            Console.WriteLine(pretty);
            return;
        }

        Console.WriteLine(text);
    }

    /// <summary>
    /// Parses the text into a JsonDocument and serializes its root with indentation; blank text or
    /// any parse error returns false and leaves pretty empty.
    /// </summary>
    private static bool TryPrettyJson(string text, out string pretty)
    {
        pretty = "";
        if (string.IsNullOrWhiteSpace(text)) return false;
        try
        {
            using var doc = JsonDocument.Parse(text);
            pretty = JsonSerializer.Serialize(doc.RootElement, JsonPrettyOpts);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static void PrintDevicesConfigTable(string json)
    {
        // Deserializes through JsonHelper rather than JsonOpts, unlike the device-view table.
        var dto = JsonHelper.Deserialize<DevicesConfigResponse>(json);

        var list = dto?.Devices;
        if (list == null || list.Count == 0)
        {
            Console.WriteLine("No devices currently configured.");
            return;
        }

        // Rule width 15+1+32+1+12+8 = 69 equals a row's length: each "| " + column + " " adds 3
        // characters and the last column adds 4 with the closing bar, so 18+35+16 = 69.
        var line = new string('-', 15 + 1 + 32 + 1 + 12 + 8);
        Console.WriteLine(line);
        Console.WriteLine($"| {"Ip",-15} " +
                          $"| {"Folder",-32} " +
                          $"| {"Enabled",-12} |");
        Console.WriteLine(line);

        foreach (var d in list)
        {
            // Ip is converted with ToString before truncation; a null Ip prints as an empty cell.
            var ip = Trunc(d.Ip?.ToString(), 15);
            // A blank or whitespace Folder shows as (auto).
            var folder = Trunc(NullOr(d.Folder, "(auto)"), 32);
            var enabled = d.Enabled ? "true" : "false";

            Console.WriteLine($"| {ip,-15} " +
                              $"| {folder,-32} " +
                              $"| {enabled,-12} |");
        }

        Console.WriteLine(line);

        if (!string.IsNullOrWhiteSpace(dto?.Version))
            Console.WriteLine("Backend version: " + dto.Version);
        if (!string.IsNullOrWhiteSpace(dto?.Status))
            Console.WriteLine("Response status: " + dto.Status);
    }


    /// <summary>
    /// Shown by the help text and, together with UtilityCommands, used to build CommandMap.
    /// </summary>
    private static readonly string[] PrimaryCommands =
    [
        ApiCommands.Status,
        ApiCommands.GetDeviceViews,
        ApiCommands.GetConfig,
        ApiCommands.SetConfig,
        ApiCommands.UpdateSettings,
        ApiCommands.Devices,
        ApiCommands.GetDevice,
        ApiCommands.AddDevice,
        ApiCommands.UpdateDevice,
        ApiCommands.DeleteDevice,
    ];

    /// <summary>
    /// The four local words at the end appear in help but are skipped by BuildCommandMap.
    /// </summary>
    private static readonly string[] UtilityCommands =
    [
        ApiCommands.StartTransfer,
        ApiCommands.StopTransfer,
        ApiCommands.Wake,
        ApiCommands.Standby,
        ApiCommands.Shutdown,
        ViewCommand,
        ListCommand,
        HelpCommand,
        ExitCommand
    ];

    /// <summary>
    /// Static field initializers run in textual order, so both arrays above are already set when
    /// BuildCommandMap reads them; moving this line above them would hand it null arrays during
    /// type initialization.
    /// </summary>
    private static readonly Dictionary<string, string> CommandMap = BuildCommandMap();

    /// <summary>
    /// Case-insensitive maps from a property name to its declared spelling, built once by
    /// reflection over each type's public properties.
    /// </summary>
    private static readonly Dictionary<string, string> DeviceSettingsKeyMap = BuildKeyMap(typeof(DeviceSettings));
    private static readonly Dictionary<string, string> AutoCopySettingsKeyMap = BuildKeyMap(typeof(AutoCopySettings));


    // Tracks files copied since last "view" for each device (by IP)
    private static readonly Dictionary<string, long> LastViewTotalsByIp = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Renders the runtime view as a seven-column table and updates the per-IP totals as it goes,
    /// so two consecutive view calls can show different "new" counts.
    /// </summary>
    private static void PrintDeviceViewTable(string json)
    {
        // Invalid JSON throws here and is reported by the catch in Main.
        var dto = JsonSerializer.Deserialize<DeviceViewResponse>(json, JsonOpts);
        var devices = dto?.Devices;
        if (devices == null || devices.Count == 0)
        {
            Console.WriteLine("No devices configured.");
            return;
        }

        // Column widths (fixed widths to keep it stable)
        const int wIp = 15;
        const int wFolder = 20;
        const int wFriendly = 18;
        const int wStatus = 12;
        const int wTot = 4;
        const int wNew = 4;
        const int wLast = 25;   // fixed, max 25 chars for Last file name

        // Rule width: the columns take 15+20+18+12+4+4+25 = 98 characters, plus 6 separators and
        // 16 extra, for 120. That matches a row, where six columns add 3 characters each and the
        // last adds 4 (98+18+4 = 120).
        var line = new string('-',
            wIp + 1 + wFolder + 1 + wFriendly + 1 + wStatus + 1 + wTot + 1 + wNew + 1 + wLast + 16);

        Console.WriteLine(line);
        Console.WriteLine($"| {"Ip",-wIp} " +
                          $"| {"Folder",-wFolder} " +
                          $"| {"Name",-wFriendly} " +
                          $"| {"Status",-wStatus} " +
                          $"| {"tot",-wTot} " +
                          $"| {"mew",-wNew} " +
                          $"| {"LastFileCopied",-wLast} |");
        Console.WriteLine(line);

        // Rows appear in the order the backend returned them.
        foreach (var d in devices)
        {
            var ip = Trunc(d.Ip, wIp);
            var folder = Trunc(NullOr(d.Folder, "(auto)"), wFolder);
            var friendly = Trunc(NullOr(d.Name, "(unknow)"), wFriendly);
            var status = d.Status.ToString();
            var total = d.TotalFilesCopied;
            var last = Trunc(NullOr(d.LastFileCopied, "-"), wLast);

            // NEW since last view (per device)
            var ipKey = d.Ip ?? string.Empty;
            // A device seen for the first time uses its own total as the baseline, so its delta is
            // 0. Example: a first view with total 10 stores 10 and shows 0, and a next view with
            // total 13 shows 3 and stores 13.
            if (!LastViewTotalsByIp.TryGetValue(ipKey, out var prevTotal))
                prevTotal = d.TotalFilesCopied; // first time: show 0
            // If the total is lower than the stored baseline, Math.Max clamps the delta to 0; the
            // difference is then cast to int for display.
            var delta = (int)Math.Max(0, d.TotalFilesCopied - prevTotal);
            // The computed count is also stored on the row's model.
            d.FilesCopiedSinceLastView = delta;
            // The baseline is overwritten after every row; devices with a null Ip all share the
            // empty-string key.
            LastViewTotalsByIp[ipKey] = d.TotalFilesCopied;

            Console.WriteLine($"| {ip,-wIp} " +
                              $"| {folder,-wFolder} " +
                              $"| {friendly,-wFriendly} " +
                              $"| {status,-wStatus} " +
                              $"| {total,-wTot} " +
                              $"| {delta,-wNew} " +
                              $"| {last,-wLast} |");
        }

        Console.WriteLine(line);

        if (!string.IsNullOrWhiteSpace(dto?.Version))
            Console.WriteLine("Backend version: " + dto.Version);
    }

    /// <summary>
    /// Returns empty for null or empty input. Strings up to max characters are kept; longer ones
    /// become max-1 characters plus an ellipsis, so the result is exactly max long. Example: a
    /// 17-character folder with max 15 becomes its first 14 characters plus "…".
    /// </summary>
    private static string Trunc(string? s, int max)
    {
        if (string.IsNullOrEmpty(s)) return "";
        return s.Length <= max ? s : (s[..(max - 1)] + "…");
    }

    /// <summary>
    /// Treats whitespace-only values the same as null.
    /// </summary>
    private static string NullOr(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value!;
    }
    private static void PrintInteractiveCommands()
    {
        Console.WriteLine("Primary commands: " + string.Join(", ", PrimaryCommands));
        Console.WriteLine("Utility commands: " + string.Join(", ", UtilityCommands));
        Console.WriteLine("Details: help <command>");
        Console.WriteLine("Tip: use quotes for values with spaces, e.g. Name=\"Press 02\"");
    }

    private static void PrintHelpHeader(string command, string whatItDoes)
    {
        Console.WriteLine($"{command}: {whatItDoes}");
    }

    /// <summary>
    /// Each example is printed under a fixed heading, indented by two spaces.
    /// </summary>
    private static void PrintExamples(params string[] lines)
    {
        Console.WriteLine("Esempi:");
        foreach (var line in lines)
        {
            Console.WriteLine($"  {line}");
        }
    }

    /// <summary>
    /// The argument is trimmed and lowercased before matching, and GetStatus shares the Status
    /// entry. Blank input shows the general list; an unrecognized name prints a message followed by
    /// that list.
    /// </summary>
    private static void PrintInteractiveCommandHelp(string command)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            PrintInteractiveCommands();
            return;
        }

        switch (command.Trim().ToLowerInvariant())
        {
            case ApiCommands.Status:
            case ApiCommands.GetStatus:
                PrintHelpHeader(ApiCommands.Status, "shows the current backend operational state (Standby, Ready, or Running).");
                Console.WriteLine($"Compatible alias: {ApiCommands.GetStatus}.");
                return;

            case ApiCommands.GetDeviceViews:
                PrintHelpHeader(ApiCommands.GetDeviceViews, "returns the runtime view of devices (status and operational info).");
                Console.WriteLine($"Useful alias: {ViewCommand} (same request, formatted as a readable table).");
                return;

            case ApiCommands.GetConfig:
                PrintHelpHeader(ApiCommands.GetConfig, "returns the complete configuration currently active in the backend.");
                return;

            case ApiCommands.SetConfig:
                PrintHelpHeader(ApiCommands.SetConfig, "replaces the entire configuration using the JSON property 'config'.");
                PrintExamples(
                    "setconfig file=config-wrapper.json",
                    "(the file must contain something like: {\"config\": { ... }})");
                return;

            case ApiCommands.UpdateSettings:
                PrintHelpHeader(ApiCommands.UpdateSettings, "updates global settings (does not modify the Devices list).");
                PrintExamples(
                    "updatesettings ScanTime=2000",
                    "updatesettings AutoStart=true LogLevel=Debug");
                Console.WriteLine("Note: parameters are sent as settings:{...}.");
                return;

            case ApiCommands.Devices:
                PrintHelpHeader(ApiCommands.Devices, "lists configured devices (DeviceSettings).");
                Console.WriteLine($"Useful alias: {ListCommand} (same request, formatted as a readable table).");
                return;

            case ApiCommands.GetDevice:
                PrintHelpHeader(ApiCommands.GetDevice, "returns a specific device by searching it by Ip.");
                PrintExamples("getdevice Ip=192.168.1.10");
                return;

            case ApiCommands.AddDevice:
                PrintHelpHeader(ApiCommands.AddDevice, "adds a new device to the configuration.");
                PrintExamples(
                    "adddevice Ip=192.168.1.10 Name=\"Press 1\" DestinationFolder=D:\\AutoCopy\\Torino AutoDownload=true",
                    "adddevice Ip=192.168.1.11 Name=\"Press 2\"");
                Console.WriteLine("Note: parameters are sent as device:{...}.");
                return;

            case ApiCommands.UpdateDevice:
                PrintHelpHeader(ApiCommands.UpdateDevice, "updates only the specified fields of the selected device (partial update).");
                PrintExamples(
                    "updatedevice Ip=192.168.1.10 Name=\"Pressa Torino 2\"",
                    "updatedevice Ip=192.168.1.10 DestinationFolder=D:\\AutoCopy\\NuovaCartella AutoDownload=false");
                Console.WriteLine("Note: Ip is mandatory and identifies the device to be updated.");
                return;

            case ApiCommands.DeleteDevice:
                PrintHelpHeader(ApiCommands.DeleteDevice, "removes a device from both configuration and runtime state.");
                PrintExamples("deletedevice Ip=192.168.1.10");
                return;

            case ApiCommands.StartTransfer:
                PrintHelpHeader(ApiCommands.StartTransfer, "starts file transfers and sets the backend state to Running.");
                return;

            case ApiCommands.StopTransfer:
                PrintHelpHeader(ApiCommands.StopTransfer, "stops file transfers and sets the backend state back to Ready (idle).");
                return;

            case ApiCommands.Wake:
                PrintHelpHeader(ApiCommands.Wake, "wakes the backend (Standby -> Ready, starts ping loops).");
                return;

            case ApiCommands.Standby:
                PrintHelpHeader(ApiCommands.Standby, "puts the backend in standby (TCP server only).");
                return;

            case ApiCommands.Shutdown:
                PrintHelpHeader(ApiCommands.Shutdown, "shuts down the backend in interactive mode only (debug/console).");
                Console.WriteLine("Note: if the backend is running as a Windows service, this command is ignored.");
                return;

            case ViewCommand:
                PrintHelpHeader(ViewCommand, "executes getdeviceviews and prints the result as a table.");
                return;

            case ListCommand:
                PrintHelpHeader(ListCommand, "executes devices and prints the result as a table.");
                return;

            case HelpCommand:
                PrintHelpHeader(HelpCommand, "shows the command list or detailed help using help <command>.");
                return;

            case ExitCommand:
                PrintHelpHeader(ExitCommand, "closes the control console.");
                return;

            default:
                Console.WriteLine($"Unknown command '{command}'.");
                PrintInteractiveCommands();
                return;
        }
    }

    /// <summary>
    /// The first word becomes the command and the rest is read as Key=Value pairs. Device commands
    /// send {"device": {...}}, updatesettings sends {"settings": {...}}, and other commands send
    /// the flat object. With no arguments, or no pairs parsed from them, body stays null.
    /// </summary>
    private static void ParseCommandLine(string line, out string command, out JsonElement? body)
    {
        SplitCommandFromArgs(line, out var rawCommand, out var argsText);
        command = NormalizeCommand(rawCommand);

        body = null;
        if (string.IsNullOrWhiteSpace(argsText)) return;

        var wrapInDevice = command.Equals(ApiCommands.AddDevice, StringComparison.OrdinalIgnoreCase)
                            || command.Equals(ApiCommands.UpdateDevice, StringComparison.OrdinalIgnoreCase);
        var wrapInSettings = command.Equals(ApiCommands.UpdateSettings, StringComparison.OrdinalIgnoreCase);

        var dict = new Dictionary<string, object?>();
        var pairs = ParseKeyValuePairs(argsText);
        // The key map decides spelling: device and settings keys follow the declared property
        // casing, while other commands only normalize "config".
        var keyMap = GetKeyMap(wrapInDevice, wrapInSettings);

        foreach (var pair in pairs)
        {
            var key = NormalizeKey(pair.Key, keyMap);
            var value = pair.Value;

            // A file= pair replaces everything: the file's JSON becomes the body unwrapped,
            // earlier pairs are discarded and later ones are never read. A missing file or invalid
            // JSON throws to Main.
            if (key.Equals("file", StringComparison.OrdinalIgnoreCase))
            {
                var text = File.ReadAllText(value);
                using var doc = JsonDocument.Parse(text);
                // Clone copies the element so it stays usable after the document is disposed at
                // the end of this block.
                body = doc.RootElement.Clone();
                return;
            }

            // A repeated key keeps its last value.
            dict[key] = ParseValue(value);
        }

        if (dict.Count == 0) return;

        if (wrapInDevice)
        {
            body = WrapObject("device", dict);
            return;
        }

        if (wrapInSettings)
        {
            body = WrapObject("settings", dict);
            return;
        }

        body = WrapRaw(dict);
    }

    /// <summary>
    /// Known commands map case-insensitively to their canonical spelling; unknown ones are trimmed,
    /// lowercased and still sent, so the backend decides whether they exist.
    /// </summary>
    private static string NormalizeCommand(string command)
    {
        if (string.IsNullOrWhiteSpace(command)) return command;
        var trimmed = command.Trim();
        if (CommandMap.TryGetValue(trimmed, out var mapped)) return mapped;
        return trimmed.ToLowerInvariant();
    }

    /// <summary>
    /// Leaves out view, list, help and exit, which Main handles before parsing.
    /// </summary>
    private static Dictionary<string, string> BuildCommandMap()
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var cmd in PrimaryCommands)
            map[cmd] = cmd;

        foreach (var cmd in UtilityCommands)
        {
            if (cmd.Equals(ViewCommand, StringComparison.OrdinalIgnoreCase)
                || cmd.Equals(ListCommand, StringComparison.OrdinalIgnoreCase)
                || cmd.Equals(HelpCommand, StringComparison.OrdinalIgnoreCase)
                || cmd.Equals(ExitCommand, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            map[cmd] = cmd;
        }

        return map;
    }

    /// <summary>
    /// Keys and values are both the C# property name, so a lookup only fixes the case of a typed
    /// key: "ip" becomes "Ip" for DeviceSettings.
    /// </summary>
    private static Dictionary<string, string> BuildKeyMap(Type type)
    {
        var keyMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var prop in type.GetProperties())
        {
            keyMap[prop.Name] = prop.Name;
        }
        return keyMap;
    }

    /// <summary>
    /// The device map is copied into a new dictionary, while the settings map is returned as the
    /// shared static instance; the callers here only read it.
    /// </summary>
    private static Dictionary<string, string> GetKeyMap(bool wrapInDevice, bool wrapInSettings)
    {
        if (wrapInDevice)
        {
            return new Dictionary<string, string>(DeviceSettingsKeyMap, StringComparer.OrdinalIgnoreCase);
        }
        else if (wrapInSettings)
        {
            return AutoCopySettingsKeyMap;
        }
        else
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["config"] = "config"
            };
        }
    }

    /// <summary>
    /// Unknown keys pass through trimmed, with the case the user typed.
    /// </summary>
    private static string NormalizeKey(string key, Dictionary<string, string> map)
    {
        var trimmed = key.Trim();
        if (map.TryGetValue(trimmed, out var mapped)) return mapped;
        return trimmed;
    }

    /// <summary>
    /// Splits at the first whitespace: "  adddevice   Ip=1" gives command "adddevice" and argsText
    /// "Ip=1".
    /// </summary>
    private static void SplitCommandFromArgs(string line, out string command, out string argsText)
    {
        var trimmed = line.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            command = "";
            argsText = "";
            return;
        }

        var split = 0;
        while (split < trimmed.Length && !char.IsWhiteSpace(trimmed[split]))
            split++;

        command = trimmed[..split];
        argsText = split < trimmed.Length ? trimmed[split..].Trim() : "";
    }

    private static List<(string Key, string Value)> ParseKeyValuePairs(string input)
    {
        var pairs = new List<(string, string)>();
        var i = 0;

        while (i < input.Length)
        {
            while (i < input.Length && char.IsWhiteSpace(input[i])) i++;
            if (i >= input.Length) break;

            var keyStart = i;
            while (i < input.Length && !char.IsWhiteSpace(input[i]) && input[i] != '=') i++;
            // A token that starts with "=" has an empty key, so one character is skipped and
            // scanning resumes.
            if (i == keyStart) { i++; continue; }
            var key = input[keyStart..i];

            while (i < input.Length && char.IsWhiteSpace(input[i])) i++;
            // A word with no "=" after it is dropped and scanning restarts at the next token: "foo
            // bar=1" yields only (bar, 1).
            if (i >= input.Length || input[i] != '=') continue;
            i++; // skip '='

            while (i < input.Length && char.IsWhiteSpace(input[i])) i++;
            if (i < input.Length && input[i] == '"')
            {
                i++;
                var valStart = i;
                while (i < input.Length && input[i] != '"') i++;
                var value = input[valStart..i];
                // A quote with no closing partner takes the rest of the input as the value; no
                // escape sequences are recognized.
                if (i < input.Length && input[i] == '"') i++;
                pairs.Add((key, value));
            }
            else
            {
                var valStart = i;
                while (i < input.Length && !char.IsWhiteSpace(input[i])) i++;
                var value = input[valStart..i];
                pairs.Add((key, value));
            }
        }

        return pairs;
    }

    /// <summary>
    /// Serializes {wrapperName: dict} and parses it back to obtain a JsonElement; Clone keeps the
    /// element valid after the document is disposed.
    /// </summary>
    private static JsonElement WrapObject(string wrapperName, Dictionary<string, object?> dict)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object?>
        {
            [wrapperName] = dict
        });
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.Clone();
    }

    /// <summary>
    /// Same round trip as WrapObject, without a wrapper property.
    /// </summary>
    private static JsonElement WrapRaw(Dictionary<string, object?> dict)
    {
        var json = System.Text.Json.JsonSerializer.Serialize(dict);
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.Clone();
    }

    /// <summary>
    /// Tries bool, then int, then invariant-culture double, and otherwise keeps the string: "true"
    /// becomes true, "2000" an int, "1.5" a double, and a path stays text. Trying int before double
    /// keeps whole numbers as integers in the JSON.
    /// </summary>
    private static object? ParseValue(string value)
    {
        if (bool.TryParse(value, out var b)) return b;
        if (int.TryParse(value, out var i)) return i;
        if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d)) return d;
        return value;
    }
}
