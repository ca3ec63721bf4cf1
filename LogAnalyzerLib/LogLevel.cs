namespace LogAnalyzerLib
{
    /// <summary>
    /// The level of a log entry or a rule. Any matches every level in a filter.
    /// </summary>
    public enum LogLevel
    {
        ERROR,
        DEBUG,
        INFO,
        WARN,
        UNKNOWN,
        Any,
    }
}
