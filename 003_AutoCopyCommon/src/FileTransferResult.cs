/*
 * Outcome of one file transfer; Timestamp defaults to the local creation time and Success to
 * false.
 */
using System;

namespace AutoCopyCommon
{
    public class FileTransferResult
    {
        public string FileName { get; set; } = "";
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public bool Success { get; set; } = false;
        public string? ErrorMessage { get; set; }
    }
}
