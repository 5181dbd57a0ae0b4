/*
 * Provides an ICMP reachability check and the application's data and temp folder paths under the
 * machine-wide common application data folder. The temp folder is a fixed subfolder of the data
 * folder, so both paths move together.
 */
using System.IO;
using System.Net.NetworkInformation;

namespace AutoCopyService;

/// <summary>
/// Shared backend paths and network utilities.
/// </summary>
internal class BackendTools
{
    /// <summary>
    /// Pings a host and returns true if reachable.
    /// </summary>
    public static bool PingHost(string nameOrAddress)
    {
        var reachable = false;
        Ping? pinger = null;

        try
        {
            pinger = new Ping();
            // The 100 ms timeout keeps a dead host from stalling the caller. A PingException
            // yields false, while other exceptions, such as an invalid argument, propagate after
            // the Ping is disposed.
            PingReply reply = pinger.Send(nameOrAddress, 100);
            reachable = reply.Status == IPStatus.Success;
        }
        catch (PingException)
        {
        }
        finally
        {
            pinger?.Dispose();
        }

        return reachable;
    }

    /// <summary>
    /// Returns application data directory.
    /// </summary>
    public static string GetAppDataDir()
    {
        return Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            "Lanvotro",
            "AutoCopy");
    }

    /// <summary>
    /// Returns application data temp directory.
    /// </summary>
    public static string GetTempDir()
    {
        return Path.Combine(GetAppDataDir(), "Temp");
    }
}
