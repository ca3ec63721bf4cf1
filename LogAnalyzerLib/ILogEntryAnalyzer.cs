using System.Collections.Generic;

namespace LogAnalyzerLib
{
    /// <summary>
    /// Matches log entries against rules, and narrows and counts the results.
    /// </summary>
    public interface ILogEntryAnalyzer
    {
        List<MatchedExpression> AnalyzeLine(List<LogEntry> entries, List<Rule> rules);
        void HandleSubRules(List<MatchedExpression> matches);
        List<MatchedExpression> HandleFilters(List<MatchedExpression> matches, Filter filter);
        LevelCounts UpdateLogLevelCount(List<LogEntry> entries);
    }
}
