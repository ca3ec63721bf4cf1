using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LogAnalyzerLib
{
    /// <summary>
    /// This class matches log entries against rules, and narrows and counts the results.
    /// </summary>
    public class LogEntryAnalyzer : ILogEntryAnalyzer
    {
        /// <summary>
        /// Matches each entry against each rule of the entry's log level.
        /// </summary>
        /// <param name="entries">the entries parsed from a log line</param>
        /// <param name="rules">the rules to match</param>
        /// <returns>
        /// A MatchedExpression for each entry and rule whose pattern is found in the entry's message.
        /// </returns>
        public List<MatchedExpression> AnalyzeLine(List<LogEntry> entries, List<Rule> rules)
        {
            var matches = new List<MatchedExpression>();
            foreach (var entry in entries)
            {
                foreach (var rule in rules.Where(r => r.LogLevel == entry.LogLevel && IsMatch(entry.Message, r)))
                {
                    matches.Add(new MatchedExpression
                    {
                        RuleID = rule.RuleID,
                        Name = rule.Name,
                        Priority = rule.Priority,
                        Solution = rule.Solution,
                        DateTime = entry.DateTime,
                        LogLevel = entry.LogLevel,
                        Message = entry.Message,
                        FilePath = entry.FilePath,
                        LineNumber = entry.LineNumber
                    });
                }
            }
            return matches;
        }

        private static bool IsMatch(string message, Rule rule)
        {
            return rule.PatternType == "Regex" ? Regex.IsMatch(message, rule.Pattern) : message.Contains(rule.Pattern);
        }

        /// <summary>
        /// Removes a rule's match from a log line that a sub-rule of it also matched; a sub-rule's
        /// RuleID is its parent's RuleID, a dot and more ("3.1" is under "3").
        /// </summary>
        /// <param name="matches">the matches, changed in place</param>
        public void HandleSubRules(List<MatchedExpression> matches)
        {
            var parents = new HashSet<MatchedExpression>(matches
                .GroupBy(m => new { m.FilePath, m.LineNumber })
                .SelectMany(line => line.Where(parent => line.Any(sub => sub.RuleID.StartsWith(parent.RuleID + ".")))));
            matches.RemoveAll(parents.Contains);
        }

        /// <summary>
        /// Narrows the matches to those that pass the filter.
        /// </summary>
        /// <param name="matches">the matches to narrow</param>
        /// <param name="filter">the first day (none when null), the log level (any when Any),
        /// the priority, and the key word (any message when empty)</param>
        /// <returns>
        /// The matches that pass the filter.
        /// </returns>
        public List<MatchedExpression> HandleFilters(List<MatchedExpression> matches, Filter filter)
        {
            return matches.Where(m => (filter.Date == null || m.DateTime.Date >= filter.Date.Value.Date)
                && (filter.LogLevel == LogLevel.Any || m.LogLevel == filter.LogLevel)
                && m.Priority == filter.PriorityLevel
                && (string.IsNullOrEmpty(filter.KeyWord) || m.Message.Contains(filter.KeyWord)))
                .ToList();
        }

        /// <summary>
        /// Counts the errors, the warnings and all of the entries.
        /// </summary>
        /// <param name="entries">the entries to count</param>
        /// <returns>
        /// The LevelCounts of the entries.
        /// </returns>
        public LevelCounts UpdateLogLevelCount(List<LogEntry> entries)
        {
            return new LevelCounts
            {
                ErrorCount = entries.Count(e => e.LogLevel == LogLevel.ERROR),
                WarningCount = entries.Count(e => e.LogLevel == LogLevel.WARN),
                TotalCount = entries.Count
            };
        }
    }
}
