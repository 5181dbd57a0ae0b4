/*
 * Routes every message from the standard logging pipeline into DebugFileWriter, with the provider
 * creating one stateless logger per category.
 */
using Microsoft.Extensions.Logging;
using System;

namespace AutoCopyService
{
    /// <summary>
    /// ILogger singolo per categoria che riversa in DebugFileWriter
    /// </summary>
    internal sealed class DebugFileLogger : ILogger
    {
        private readonly string category;

        public DebugFileLogger(string category)
        {
            this.category = category;
        }

        public IDisposable? BeginScope<TState>(TState state) => null;

        /// <summary>
        /// Every level except None counts as enabled, so no level filtering happens in this class.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId,
                                TState state, Exception? exception,
                                Func<TState, Exception?, string> formatter)
        {
            // The exception reaches only the formatter; it is not written on a separate line.
            string msg = formatter(state, exception);
            DebugFileWriter.Write($"{logLevel} {category}: {msg}");
        }
    }

    internal sealed class DebugFileLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new DebugFileLogger(categoryName);
        public void Dispose() { }
    }
}
