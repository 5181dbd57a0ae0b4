/*
 * Command line of the press stand-in: a stand-in for a press's FTP server, for trying and testing
 * the copy service without a device; not a general FTP server.
 * Usage: PressFtpStub <address> <folder> [port]   (port defaults to 21, as on a press)
 */
using System.Net;

namespace PressFtpStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3
                || !IPAddress.TryParse(args[0], out IPAddress? address)
                || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("Usage: PressFtpStub <address> <folder> [port]   e.g. 127.0.0.2 /tmp/press1");
                Console.Error.WriteLine("The folder must exist; the port defaults to 21.");
                return 2;
            }
            int port = 21;
            if (args.Length == 3 && !int.TryParse(args[2], out port))
            {
                Console.Error.WriteLine($"Invalid port '{args[2]}'.");
                return 2;
            }

            using var server = new PressFtpServer(address, args[1], port);
            server.Start();
            Console.WriteLine($"Press stand-in serving {Path.GetFullPath(args[1])} on ftp://{address}:{server.Port}/ (Ctrl+C stops)");

            // Waits until Ctrl+C; the using above stops the server on the way out.
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            return 0;
        }
    }
}
