/*
 * Carries one rule matched on one entry: the rule's ID, name, priority and solution sit beside the
 * entry's date, level, message, file path and line number.
 */
using System;

namespace LogAnalyzerLib
{
    /// <summary>
    /// One rule matched on one log entry.
    /// </summary>
    public class MatchedExpression
    {
        public string RuleID { get; set; }
        public string Name { get; set; }
        public PriorityLevel Priority { get; set; }
        public string Solution { get; set; }
        public DateTime DateTime { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Message { get; set; }
        public string FilePath { get; set; }
        public int LineNumber { get; set; }
    }
}
