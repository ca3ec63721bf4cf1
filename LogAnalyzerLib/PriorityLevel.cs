namespace LogAnalyzerLib
{
    /// <summary>
    /// The priority of a rule.
    /// </summary>
    public enum PriorityLevel
    {
        High,
        Medium,
        Low,
    }
}
