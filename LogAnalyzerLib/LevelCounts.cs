namespace LogAnalyzerLib
{
    /// <summary>
    /// How many log entries are errors, how many are warnings, and how many there are in all.
    /// </summary>
    public class LevelCounts
    {
        public int ErrorCount { get; set; }
        public int WarningCount { get; set; }
        public int TotalCount { get; set; }
    }
}
