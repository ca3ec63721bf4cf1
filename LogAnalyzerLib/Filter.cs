using System;

namespace LogAnalyzerLib
{
    /// <summary>
    /// What a list of matches is narrowed to: a first day, a log level, a priority and a key word.
    /// </summary>
    public class Filter
    {
        /// <summary>
        /// The first day shown; null for no date limit.
        /// </summary>
        public DateTime? Date { get; set; }
        public LogLevel LogLevel { get; set; }
        public PriorityLevel PriorityLevel { get; set; }
        /// <summary>
        /// Text that the message must contain; null or empty for any message.
        /// </summary>
        public string KeyWord { get; set; }
    }
}
