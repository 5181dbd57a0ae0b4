/*
 * A stand-in for a press's FTP server, for trying and testing the copy service without a device;
 * not a general FTP server. It serves one local folder on one address as a press does: anonymous
 * login, passive mode only, DOS-style LIST lines, and just the commands .NET's FtpWebRequest sends
 * (USER, PASS, OPTS, PWD, CWD, TYPE, PASV, LIST, RETR, DELE, RMD, MKD, QUIT); anything else
 * gets 502. Paths are taken relative to the current directory or to "/", and a path that would
 * leave the served folder is refused with 550.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PressFtpStub
{
    public sealed class PressFtpServer : IDisposable
    {
        private readonly IPAddress _address;
        private readonly string _root;
        private readonly int _port;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener? _listener;

        public PressFtpServer(IPAddress address, string folder, int port = 21)
        {
            _address = address;
            _root = Path.GetFullPath(folder);
            _port = port;
        }

        /// <summary>
        /// Gets one line per command received, e.g. "127.0.0.2 &lt; RETR JOB1/FBC12/C0034.prv".
        /// Writes to the console unless replaced; null keeps the server quiet.
        /// </summary>
        public Action<string>? Log { get; set; } = Console.WriteLine;

        /// <summary>The port bound by Start (the one asked for, or the one chosen for port 0).</summary>
        public int Port { get; private set; }

        /// <summary>Binds the control port and returns once it is listening.</summary>
        public void Start()
        {
            if (!Directory.Exists(_root))
            {
                throw new DirectoryNotFoundException($"Folder to serve not found: {_root}");
            }
            var listener = new TcpListener(_address, _port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _listener = listener;
            _ = AcceptLoop(listener);
        }

        /// <summary>Stops listening and closes every open control connection.</summary>
        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Dispose();
                }
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task AcceptLoop(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return; // Stop closed the listener.
                }
                lock (_clients)
                {
                    _clients.Add(client);
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>One control connection: reads commands until QUIT, close or Stop.</summary>
        private async Task Serve(TcpClient client)
        {
            string cwd = "/";
            TcpListener? data = null;
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                await writer.WriteLineAsync("220 Press FTP stand-in ready.");

                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    Log?.Invoke($"{_address} < {line}");
                    int space = line.IndexOf(' ');
                    string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                    string arg = space < 0 ? "" : line.Substring(space + 1);
                    string? path = Resolve(cwd, arg);
                    string local = path == null ? "" : Path.Combine(_root, path.TrimStart('/'));

                    switch (verb)
                    {
                        case "USER":
                            await writer.WriteLineAsync("331 Any password will do.");
                            break;
                        case "PASS":
                            await writer.WriteLineAsync("230 Logged in.");
                            break;
                        case "OPTS":
                        case "TYPE":
                            await writer.WriteLineAsync("200 OK.");
                            break;
                        case "PWD":
                            await writer.WriteLineAsync($"257 \"{cwd}\" is the current directory.");
                            break;
                        case "CWD":
                            if (path != null && Directory.Exists(local))
                            {
                                cwd = path;
                                await writer.WriteLineAsync("250 Directory changed.");
                            }
                            else
                            {
                                await writer.WriteLineAsync("550 No such directory.");
                            }
                            break;
                        case "PASV":
                            data?.Stop();
                            data = new TcpListener(_address, 0);
                            data.Start();
                            int dataPort = ((IPEndPoint)data.LocalEndpoint).Port;
                            string host = string.Join(",", _address.GetAddressBytes());
                            await writer.WriteLineAsync($"227 Entering Passive Mode ({host},{dataPort / 256},{dataPort % 256}).");
                            break;
                        case "LIST":
                            if (path != null && Directory.Exists(local))
                            {
                                byte[] listing = Listing(local);
                                await SendData(data, writer, s => s.WriteAsync(listing).AsTask());
                                data = null;
                            }
                            else
                            {
                                await writer.WriteLineAsync("550 No such directory.");
                            }
                            break;
                        case "RETR":
                            FileStream? file = null;
                            if (path != null && File.Exists(local) && TryDo(() => file = File.OpenRead(local)))
                            {
                                using (file)
                                {
                                    await SendData(data, writer, s => file!.CopyToAsync(s));
                                }
                                data = null;
                            }
                            else
                            {
                                await writer.WriteLineAsync("550 No such file.");
                            }
                            break;
                        case "DELE":
                            bool deleted = path != null && File.Exists(local) && TryDo(() => File.Delete(local));
                            await writer.WriteLineAsync(deleted ? "250 File deleted." : "550 No such file.");
                            break;
                        case "RMD":
                            bool removed = path != null && path != "/" && Directory.Exists(local)
                                && !Directory.EnumerateFileSystemEntries(local).Any()
                                && TryDo(() => Directory.Delete(local));
                            await writer.WriteLineAsync(removed ? "250 Directory removed." : "550 No such directory, or not empty.");
                            break;
                        case "MKD":
                            bool made = path != null && !Directory.Exists(local) && !File.Exists(local)
                                && Directory.Exists(Path.GetDirectoryName(local))
                                && TryDo(() => Directory.CreateDirectory(local));
                            await writer.WriteLineAsync(made ? $"257 \"{path}\" created." : "550 Cannot create directory.");
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 Bye.");
                            return;
                        default:
                            await writer.WriteLineAsync("502 Command not implemented.");
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // The client went away or Stop closed the connection.
            }
            finally
            {
                data?.Stop();
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Dispose();
            }
        }

        /// <summary>
        /// Sends 150, takes the client's connection on the PASV listener, writes the data, closes
        /// it and sends 226 (425 if there was no PASV or the transfer failed).
        /// </summary>
        private static async Task SendData(TcpListener? data, StreamWriter writer, Func<Stream, Task> write)
        {
            if (data == null)
            {
                await writer.WriteLineAsync("425 Use PASV first.");
                return;
            }
            await writer.WriteLineAsync("150 Opening data connection.");
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using var connection = await data.AcceptTcpClientAsync(timeout.Token);
                using var stream = connection.GetStream();
                await write(stream);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is OperationCanceledException)
            {
                await writer.WriteLineAsync("425 Data transfer failed.");
                return;
            }
            finally
            {
                data.Stop();
            }
            await writer.WriteLineAsync("226 Transfer complete.");
        }

        /// <summary>
        /// Turns a command argument into an absolute path below "/" such as "/JOB1/FBC12", taking
        /// it relative to cwd unless it starts with "/". Returns null if ".." would climb above
        /// "/" or a part is rooted or holds a backslash.
        /// </summary>
        private static string? Resolve(string cwd, string arg)
        {
            var parts = new List<string>();
            string full = arg.StartsWith('/') ? arg : cwd + "/" + arg;
            foreach (string part in full.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".")
                {
                    continue;
                }
                if (part == "..")
                {
                    if (parts.Count == 0)
                    {
                        return null;
                    }
                    parts.RemoveAt(parts.Count - 1);
                    continue;
                }
                if (part.Contains('\\') || Path.IsPathRooted(part))
                {
                    return null;
                }
                parts.Add(part);
            }
            return "/" + string.Join("/", parts);
        }

        /// <summary>
        /// DOS-style listing as a press sends it, folders first, from the real file times:
        /// "12-01-26  10:20AM  &lt;DIR&gt;  JOB1" and "12-01-26  10:20AM  1234  C0034.prv", CRLF ends.
        /// </summary>
        private static byte[] Listing(string folder)
        {
            var text = new StringBuilder();
            var info = new DirectoryInfo(folder);
            foreach (var dir in info.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal))
            {
                text.Append($"{Stamp(dir.LastWriteTime)}  <DIR>  {dir.Name}\r\n");
            }
            foreach (var file in info.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
            {
                text.Append($"{Stamp(file.LastWriteTime)}  {file.Length.ToString(CultureInfo.InvariantCulture)}  {file.Name}\r\n");
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static string Stamp(DateTime time)
        {
            return time.ToString("MM-dd-yy  hh:mmtt", CultureInfo.InvariantCulture);
        }

        /// <summary>Runs a file system action; false if it failed.</summary>
        private static bool TryDo(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
