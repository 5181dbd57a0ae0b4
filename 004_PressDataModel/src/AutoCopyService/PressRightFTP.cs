/*
 * Runs FTP commands against one device, building a fresh FtpWebRequest for every call from the
 * base URL plus a path, always with the same passive, binary, timeout and proxy settings. Each
 * command records its verb, URL, last error message and activity time in the public diagnostic
 * properties. It then tries up to three times, pausing longer after each failure, and on final
 * failure logs a warning and returns false or an empty list. GetList hands the detailed listing
 * text to TraduciLineeDIR1, which keeps only the lines TryParseDir1Line can read. Login replaces
 * the empty credential that later requests carry.
 */
using AutoCopyCommon;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace AutoCopyService
{
    class PressRightFTP
    {
        private string _serverBaseUrl;
        private NetworkCredential _credential;
        private readonly ILogger _logger;
        /// <summary>
        /// _keepAlive and _useProxy are left at false, so each request closes its control
        /// connection after the reply and has its proxy cleared.
        /// </summary>
        private bool _keepAlive;
        private bool _useProxy;

        // Diagnostics
        public bool LastListSucceeded { get; private set; }
        /// <summary>
        /// Cleared when a command starts, then set to the message of each failed attempt, so after
        /// a success that needed a retry it still shows the earlier failure.
        /// </summary>
        public string LastError { get; private set; }
        public string LastCommand { get; private set; }
        public string LastUrl { get; private set; }
        /// <summary>
        /// Refreshed when a command starts and after every failure; GetList and DeleteFolder do not
        /// refresh it again on success.
        /// </summary>
        public DateTime LastActivityUtc { get; private set; }

        // Tuning knobs (prefer fixed, passive, real types)
        private bool _usePassive = true;                  // FIRST: passive
        private bool _useBinary = true;                   // Always binary
        private int _timeoutMs = 15_000;                 // Operation timeout (15s)
        private int _readWriteTimeoutMs = 15_000;        // Per read/write timeout  
        private int _bufferSize = 16 * 1024;             // Buffer size (16KB)
        /// <summary>
        /// With 3 attempts and a 200 ms base, a command that keeps failing waits 200 ms after the
        /// first try and 400 ms after the second, with no wait after the last.
        /// </summary>
        private int _maxAttempts = 3;                    // Retries
        private int _baseRetryDelayMs = 200;             // Backoff

        public PressRightFTP(string ip, ILogger? logger = null)
        {
            // Trailing slashes are dropped so each command can add exactly one separator before
            // its path.
            _serverBaseUrl = $"ftp://{ip}".TrimEnd('/');
            // Requests sent before Login use an empty user name and password.
            _credential = new NetworkCredential("", "");
            _logger = logger;
            LastError = "";
            LastCommand = "";
            LastUrl = "";
            LastActivityUtc = DateTime.UtcNow;
        }

        public void Login(string user, string password)
        {
            _credential = new NetworkCredential(user, password);
        }

        public List<FtpItem> GetList(string folder)
        {
            // Reset first so a caller can tell an empty folder (true with no items) from a failed
            // listing (false with an empty list).
            LastListSucceeded = false;
            LastCommand = "LIST";
            LastActivityUtc = DateTime.UtcNow;

            // Normalize folder
            if (string.IsNullOrEmpty(folder)) folder = "/";
            if (folder.Length == 0) folder = "/";

            // Build URL (make sure we get exactly one slash after server base)
            string fullUrl = _serverBaseUrl.TrimEnd('/') + "/" + folder.TrimStart('/');
            LastUrl = fullUrl;
            LastError = "";

            for (int attempt = 1; attempt <= _maxAttempts; attempt++)
            {
                try
                {
                    var request = (FtpWebRequest)WebRequest.Create(fullUrl);
                    // A detailed listing returns one text line per entry, which TraduciLineeDIR1
                    // turns into items.
                    request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                    request.Credentials = _credential;
                    request.UseBinary = _useBinary;
                    request.UsePassive = _usePassive; // FIRST: passive
                    request.KeepAlive = _keepAlive;
                    request.Timeout = _timeoutMs;
                    request.ReadWriteTimeout = _readWriteTimeoutMs;
                    // A null Proxy sends the request straight to the device instead of through any
                    // system proxy.
                    if (!_useProxy) request.Proxy = null;

                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var sr = new System.IO.StreamReader(stream))
                    {
                        // The whole reply is read before parsing, so a partly read listing is
                        // never turned into items.
                        string risposta = sr.ReadToEnd();
                        _logger?.LogDebug("LIST {url}", fullUrl);
                        var items = TraduciLineeDIR1(risposta);
                        LastListSucceeded = true;
                        return items;
                    }
                }
                catch (Exception ex)
                {
                    // Every exception type is retried here, including error replies from the
                    // server.
                    LastError = ex.Message;
                    LastActivityUtc = DateTime.UtcNow;
                    if (attempt < _maxAttempts)
                    {
                        int backoff = _baseRetryDelayMs * attempt;
                        // The method is synchronous, so the calling thread blocks for the pause.
                        try { System.Threading.Tasks.Task.Delay(backoff).Wait(); } catch { }
                        continue;
                    }
                }
            }

            // Reached only after every attempt failed; LastError holds the last attempt's message.
            _logger?.LogWarning("FTP LIST command failed for {url}. Error: {error}", fullUrl, LastError);
            return new List<FtpItem>(0);
        }

		public bool DeleteFile(string fileName)
		{
			LastCommand = "DELE";
			LastActivityUtc = DateTime.UtcNow;

			// A null fileName throws NullReferenceException here, before the retry handling
			// starts.
			string fullUrl = _serverBaseUrl.TrimEnd('/') + "/" + fileName.TrimStart('/');
			LastUrl = fullUrl;
			LastError = "";

			for (int attempt = 1; attempt <= _maxAttempts; attempt++)
			{
				try
				{
					var request = (FtpWebRequest)WebRequest.Create(fullUrl);
					request.Method = WebRequestMethods.Ftp.DeleteFile;
					request.Credentials = _credential;
					request.UseBinary = _useBinary;
					request.UsePassive = _usePassive; // passive first
					request.KeepAlive = _keepAlive;
					request.Timeout = _timeoutMs;
					request.ReadWriteTimeout = _readWriteTimeoutMs;
					if (!_useProxy) request.Proxy = null;

					// The reply carries no data, so it is disposed at once; reaching the next line
					// means the server accepted DELE.
					using (request.GetResponse()) { }
					LastActivityUtc = DateTime.UtcNow;
					return true;
				}
				catch (Exception ex)
				{
					LastError = ex.Message;
					LastActivityUtc = DateTime.UtcNow;
					if (attempt < _maxAttempts)
					{
						int backoff = _baseRetryDelayMs * attempt;
						try { System.Threading.Tasks.Task.Delay(backoff).Wait(); } catch { }
						continue;
					}
				}
			}

			_logger?.LogWarning("FTP DELE command failed for {url}. Error: {error}", fullUrl, LastError);
			return false;
		}

		public bool DeleteFolder(string folderName)
		{
			LastCommand = "RMD";
			LastActivityUtc = DateTime.UtcNow;

			// An empty name becomes the root, so RMD is sent for base + "/".
			if (string.IsNullOrEmpty(folderName)) folderName = "/";
			if (folderName.Length == 0) folderName = "/";

			string fullUrl = _serverBaseUrl.TrimEnd('/') + "/" + folderName.TrimStart('/');
			LastUrl = fullUrl;
			LastError = "";

			for (int attempt = 1; attempt <= _maxAttempts; attempt++)
			{
				try
				{
					var request = (FtpWebRequest)WebRequest.Create(fullUrl);
					request.Method = WebRequestMethods.Ftp.RemoveDirectory;
					request.Credentials = _credential;
					request.UseBinary = _useBinary;
					request.UsePassive = _usePassive;
					request.KeepAlive = _keepAlive;
					request.Timeout = _timeoutMs;
					request.ReadWriteTimeout = _readWriteTimeoutMs;
					if (!_useProxy) request.Proxy = null;

					using (request.GetResponse()) { }
					return true;
				}
				catch (Exception ex)
				{
					LastError = ex.Message;
					LastActivityUtc = DateTime.UtcNow;
					if (attempt < _maxAttempts)
					{
						int backoff = _baseRetryDelayMs * attempt;
						try { System.Threading.Tasks.Task.Delay(backoff).Wait(); } catch { }
						continue;
					}
				}
			}

			_logger?.LogWarning("FTP RMD command failed for {url}. Error: {error}", fullUrl, LastError);
			return false;
		}

		public bool DownloadFile(string remoteFile, string localFile)
		{
			LastCommand = "RETR";
			LastActivityUtc = DateTime.UtcNow;

			// Add small delay to ensure file is ready to download
			try { System.Threading.Tasks.Task.Delay(500).Wait(); } catch { }

			string fullUrl = _serverBaseUrl.TrimEnd('/') + "/" + remoteFile.TrimStart('/');
			LastUrl = fullUrl;
			LastError = "";

			for (int attempt = 1; attempt <= _maxAttempts; attempt++)
			{
				try
				{
					var request = (FtpWebRequest)WebRequest.Create(fullUrl);
					request.Method = WebRequestMethods.Ftp.DownloadFile;
					request.Credentials = _credential;
					request.UseBinary = _useBinary;
					request.UsePassive = _usePassive;
					request.KeepAlive = _keepAlive;
					request.Timeout = _timeoutMs;
					request.ReadWriteTimeout = _readWriteTimeoutMs;
					if (!_useProxy) request.Proxy = null;

					using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
					using (Stream responseStream = response.GetResponseStream())
					using (FileStream fs = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.Read))
					{
						byte[] buffer = new byte[_bufferSize];
						int bytesRead;
						// Copies in _bufferSize chunks until Read returns 0, which marks the end
						// of the transfer.
						while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							fs.Write(buffer, 0, bytesRead);
						}
					}
					LastActivityUtc = DateTime.UtcNow;
					return true;
				}
				catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.DirectoryNotFoundException || ex is System.IO.PathTooLongException || ex is NotSupportedException || (ex is System.IO.IOException && ex.InnerException is not System.Net.Sockets.SocketException))
				{
					// Local file errors of these types are not retried: the method stops and
					// rethrows them wrapped in InvalidOperationException, so the caller gets an
					// exception instead of false. A network read failure, an IOException over a
					// SocketException, is retried below.
					LastError = ex.Message;
					LastActivityUtc = DateTime.UtcNow;
					throw new InvalidOperationException($"Cannot write local file '{localFile}'", ex);
				}
				catch (Exception ex)
				{
					// Other failures, such as error replies, timeouts or a broken data connection,
					// go to the retry pause.
					LastError = ex.Message;
					LastActivityUtc = DateTime.UtcNow;
					if (attempt < _maxAttempts)
					{
						int backoff = _baseRetryDelayMs * attempt;
						try { System.Threading.Tasks.Task.Delay(backoff).Wait(); } catch { }
						continue;
					}
				}
			}

			_logger?.LogWarning("FTP RETR command failed for {url}. Error: {error}", fullUrl, LastError);
			return false;
		}

		public bool CreateFolder(string folderName)
		{
			LastCommand = "MKD";
			LastActivityUtc = DateTime.UtcNow;

			string fullUrl = _serverBaseUrl.TrimEnd('/') + "/" + folderName.TrimStart('/');
			LastUrl = fullUrl;
			LastError = "";

			for (int attempt = 1; attempt <= _maxAttempts; attempt++)
			{
				try
				{
					var request = (FtpWebRequest)WebRequest.Create(fullUrl);
					request.Method = WebRequestMethods.Ftp.MakeDirectory;
					request.Credentials = _credential;
					request.UseBinary = _useBinary;
					request.UsePassive = _usePassive; // FIRST: passive
					request.KeepAlive = _keepAlive;
					request.Timeout = _timeoutMs;
					request.ReadWriteTimeout = _readWriteTimeoutMs;
					if (!_useProxy) request.Proxy = null;

					using (request.GetResponse()) { }
					LastActivityUtc = DateTime.UtcNow;
					return true;
				}
				catch (Exception ex)
				{
					LastError = ex.Message;
					LastActivityUtc = DateTime.UtcNow;
					if (attempt < _maxAttempts)
					{
						int backoff = _baseRetryDelayMs * attempt;
						try { System.Threading.Tasks.Task.Delay(backoff).Wait(); } catch { }
						continue;
					}
				}
			}

			_logger?.LogWarning("FTP MKD command failed for {url}. Error: {error}", fullUrl, LastError);
			return false;
		}

		/// <summary>
		/// Builds an absolute FTP path: blank parts are skipped and each part loses its leading and
		/// trailing slashes, so ("/in/", "", "sub//", "a.txt") gives "/in/sub/a.txt", while slashes
		/// inside a part stay. No parts gives "/".
		/// </summary>
		public static string CombineFtpPath(params string[] parts)
		{
			if (parts == null || parts.Length == 0) return "/";

			var sb = new System.Text.StringBuilder();
			bool first = true;
			for (int i = 0; i < parts.Length; i++)
			{
				var p = parts[i];
				if (string.IsNullOrWhiteSpace(p)) continue;

				var t = p.Trim('/');              // rimuove / iniziali/finali
				if (t.Length == 0) continue;      // salta segmenti vuoti

				if (!first) sb.Append('/');
				sb.Append(t);
				first = false;
			}
			return "/" + sb.ToString();         // ritorna sempre path assoluto e normalizzato
		}

		/// <summary>
		/// Splits on both slash kinds and drops empty segments, so "/in//sub/a.txt" becomes
		/// Path.Combine("in", "sub", "a.txt"), a relative path. A ".." or rooted segment throws
		/// ArgumentException, so the segments cannot step above the folder the caller joins the
		/// result to.
		/// </summary>
		public static string FtpPathToLocalPath(string ftpPath)
        {
            string[] segments = ftpPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var segment in segments)
            {
                if (segment == ".." || Path.IsPathRooted(segment))
                    throw new ArgumentException($"Invalid path segment in '{ftpPath}'", nameof(ftpPath));
            }

            return Path.Combine(segments);
        }

		/// <summary>
		/// Only CRLF separates entries and empty lines are dropped; a line that TryParseDir1Line
		/// rejects is left out, so a header such as "total 12" (two tokens) vanishes.
		/// </summary>
		private List<FtpItem> TraduciLineeDIR1(string buffer)
		{
			List<FtpItem> risultato = new List<FtpItem>();
			if (string.IsNullOrEmpty(buffer)) return risultato;

			string[] listaStringhe = buffer.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < listaStringhe.Length; i++)
			{
				FtpItem item;
				if (TryParseDir1Line(listaStringhe[i], out item))
					risultato.Add(item);
			}
			return risultato;
		}

		private bool TryParseDir1Line(string testo, out FtpItem item)
		{
			// Parsing robusto per formati noti: DOS e Unix-like.
			// Evita edge-case sienti nei casi inconsistenti (tipico momento di aggiornamento di un file in FTP).
			bool valido = false;
			item = new FtpItem();

			// Tokenizer: separa ma non rimuove parte dei nomi con spazi.
			List<string> tokens = new List<string>();
			// Collects the first three space-separated tokens, then takes everything from the
			// fourth token's first character to the end as the name, so spaces inside names
			// survive: "DATE  TIME  <DIR>  My Folder" gives "DATE", "TIME", "<DIR>", "My Folder".
			int tokenLen = 0;
			for (int i = 0; i < testo.Length; i++)
			{
				if (testo[i] != ' ')
				{
					if (tokens.Count >= 3)
					{
						tokens.Add(testo.Substring(i));
						tokenLen = 0;
						break;
					}
					tokenLen++;
				}
				else if (tokenLen > 0)
				{
					tokens.Add(testo.Substring(i - tokenLen, tokenLen));
					tokenLen = 0;
				}
			}
			// A token still open at the end of the line is added; a line with fewer than four
			// tokens fails the check below and is rejected.
			if (tokenLen > 0 && tokens.Count < 3) tokens.Add(testo.Substring(testo.Length - tokenLen, tokenLen));

			// Almeno [data][ora][size][nome]
			if (tokens.Count >= 4)
			{
				item.Size = 0;
				item.ModifyDate = default(DateTime);
				item.IsFile = false;
				item.IsFolder = false;
				item.IsSymlink = false;
				item.Name = tokens[3];

				// A "<DIR>" size column marks a folder. Any other size that is not a number leaves
				// both IsFile and IsFolder false, yet the line can still be accepted.
				if (tokens[2].Trim().Equals("<dir>", StringComparison.OrdinalIgnoreCase))
				{
					item.IsFolder = true;
				}
				else
				{
					long fileSize;
					if (Int64.TryParse(tokens[2], out fileSize))
					{
						item.Size = fileSize;
						item.IsFile = true;
					}
				}

				// Both formats read the date as month-day-year. If a date field fails to parse,
				// year 1980, month 1, day 1 stay, and the time alone can still make the line
				// valid.
				string[] dataParts = tokens[0].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
				string[] timeParts = tokens[1].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

				int year = 1980;
				int month = 1;
				int day = 1;
				int hour = 0;
				int minute = 0;
				int second = 0;

				// DOS: mm-dd-yy hh:mmpm/am
				if (dataParts.Length == 3 && timeParts.Length == 2)
				{
					int mmTmp, ddTmp, yyTmp;
					if (Int32.TryParse(dataParts[1], out ddTmp)
						&& Int32.TryParse(dataParts[0], out mmTmp)
						&& Int32.TryParse(dataParts[2], out yyTmp))
					{
						// A two-digit year yy becomes 2000 + yy.
						year = 2000 + yyTmp;
						month = mmTmp;
						day = ddTmp;
					}

					// The minutes token must be exactly two digits plus a two-letter suffix:
					// "03:45PM" gives hour 15 and minute 45, "12:10PM" stays at hour 12 and
					// "12:10AM" gives hour 0. Any other length leaves the line invalid.
					if (timeParts[1].Length == 4)
					{
						string meridiem = timeParts[1].Substring(2, 2);
						int hhTmp, minTmp;
						if (Int32.TryParse(timeParts[0], out hhTmp)
							&& Int32.TryParse(timeParts[1].Substring(0, 2), out minTmp))
						{
							if (meridiem.Equals("PM", StringComparison.CurrentCultureIgnoreCase) && hhTmp < 12)
								hhTmp += 12;
							else if (meridiem.Equals("AM", StringComparison.CurrentCultureIgnoreCase) && hhTmp == 12)
								hhTmp = 0;

							hour = hhTmp;
							minute = minTmp;
							valido = true;
						}
					}
				}
				// Unix-like: mm-dd-yyyy hh:mm:ss
				else if (dataParts.Length == 3 && timeParts.Length == 3)
				{
					int mmTmp, ddTmp, yyTmp;
					if (Int32.TryParse(dataParts[1], out ddTmp)
						&& Int32.TryParse(dataParts[0], out mmTmp)
						&& Int32.TryParse(dataParts[2], out yyTmp))
					{
						// A four-digit year is used as is, and "hh:mm:ss" sets all three time
						// fields.
						year = yyTmp;
						month = mmTmp;
						day = ddTmp;
					}

					int hhTmp, minTmp, ssTmp;
					if (Int32.TryParse(timeParts[0], out hhTmp)
						&& Int32.TryParse(timeParts[1], out minTmp)
						&& Int32.TryParse(timeParts[2], out ssTmp))
					{
						hour = hhTmp;
						minute = minTmp;
						second = ssTmp;
						valido = true;
					}
				}

				if (valido && item.IsFolder)
				{
					// Alcuni server includono . e ..
					if (item.Name == "." || item.Name == "..")
						valido = false;
				}

				// Rejects names that contain slashes or are rooted, so a listed name cannot point
				// outside the listed folder when it is joined to a path.
				if (valido && !IsPlainName(item.Name))
					valido = false;

				if (valido)
				{
					// Valida componenti data/ora prima di costruire DateTime
					try
					{
						// The constructor throws on out-of-range parts such as month 13 or hour
						// 25; the catch turns that into a rejected line instead of an exception
						// from GetList. The time is stamped as local.
						item.ModifyDate = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Local);
					}
					catch
					{
						valido = false;
					}
				}
			}

			return valido;
		}

		private static bool IsPlainName(string name)
		{
			return name.Length > 0
				&& name != "."
				&& name != ".."
				&& name.IndexOfAny(new[] { '/', '\\' }) < 0
				&& !Path.IsPathRooted(name);
		}
	}

	/// <summary>
	/// A plain record filled by TryParseDir1Line, which always sets IsSymlink to false.
	/// </summary>
	class FtpItem
    {
        public string Name = string.Empty;
        public Int64 Size;
        public DateTime ModifyDate;
        public bool IsFolder;
        public bool IsFile;
        public bool IsSymlink;
    }
}
