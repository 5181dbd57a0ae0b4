/*
 * Appends timestamped lines to a single debug log under the machine's common application-data
 * folder. One static lock serialises writers, and the file is rotated before a write once it
 * reaches the size limit. Every failure is swallowed.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text;

namespace AutoCopyService
{
    internal sealed class DebugFileWriter
    {
        private static readonly object _lock = new();
        private static readonly string _logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Lanvotro", "AutoCopy", "debug");
        private static readonly string _logFile = Path.Combine(_logDir, "debug.log");
        /// <summary>
        /// The limit is 1,048,576 bytes. The check runs before appending, so the file can exceed it
        /// by one line before it is rotated.
        /// </summary>
        private const long MaxFileSize = 1024 * 1024; // ~1 MB

        public static void Write(string message)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(_logDir);
                    RotateIfNeeded();
                    var ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    var line = $"{ts}  {message}{Environment.NewLine}";
                    File.AppendAllText(_logFile, line, Encoding.UTF8);
                }
            }
            catch
            {
                // mai rompere il service per un errore di log
            }
        }

        private static void RotateIfNeeded()
        {
            try
            {
                if (!File.Exists(_logFile)) return;
                var fi = new FileInfo(_logFile);
                if (fi.Length < MaxFileSize) return;

                // Only one older generation is kept because the previous debug.old.log is deleted,
                // so the two files together stay near twice MaxFileSize.
                var oldPath = Path.Combine(_logDir, "debug.old.log");
                if (File.Exists(oldPath)) File.Delete(oldPath);
                File.Move(_logFile, oldPath);
            }
            catch
            {
                // ignora
            }
        }
    }
}
