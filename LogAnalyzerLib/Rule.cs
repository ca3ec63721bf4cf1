namespace LogAnalyzerLib
{
    /// <summary>
    /// One rule of a rule file: a pattern to find in the messages of one log level, and the
    /// solution to show for it.
    /// </summary>
    public class Rule
    {
        public string RuleID { get; set; }
        public string Name { get; set; }
        public string Pattern { get; set; }
        /// <summary>
        /// "Regex" when Pattern is a regular expression; any other value finds it as plain text.
        /// </summary>
        public string PatternType { get; set; }
        public LogLevel LogLevel { get; set; }
        public PriorityLevel Priority { get; set; }
        public string Solution { get; set; }
    }
}
