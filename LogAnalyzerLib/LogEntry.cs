using System;

namespace LogAnalyzerLib
{
    /// <summary>
    /// One entry of a log file, with any continuation lines joined to its message.
    /// </summary>
    public class LogEntry
    {
        public DateTime DateTime { get; set; }
        public string ThreadId { get; set; }
        public string Source { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }
        public int LineNumber { get; set; }
    }
}
