/*
 * Runs the library over one fixed three-entry log and two rule files: entries are parsed, rules
 * are loaded through temporary files, matches are made and sub-rules pruned, then filters and
 * counts are checked. The expected rule IDs, line numbers and counts below all follow from tracing
 * Log through that path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LogAnalyzerLib;
using LogAnalyzerUI;
using Xunit;

namespace LogAnalyzer.Tests
{
    /// <summary>
    /// The jobs of the program, through LogParser, RuleHarvester and LogEntryAnalyzer as MainWindow joins them.
    /// </summary>
    public class LogAnalyzerTests
    {
        /// <summary>
        /// Split on '\n', this gives five lines: an ERROR entry, its stack-trace continuation, a
        /// WARN entry, a blank line and an INFO entry that no rule matches.
        /// </summary>
        private const string Log = "04-25-19 03:01:20.547 [58] ERROR - Db.Connection - Timeout expired on server SQL01\n"
            + "   at Db.Connection.Open()\n"
            + "04-25-19 03:01:21.100 [58] WARN - Cache - Cache miss rate 45%\n"
            + "\n"
            + "04-27-19 11:11:11.111 [7] INFO - Web - Request took 12ms";

        // A rule file as JSONWindow.CreateJSON writes it.
        private const string RuleFile = @"{
  ""schema"": ""1"",
  ""rules"": [
    {
      ""RuleID"": ""3"",
      ""Name"": ""Timeout"",
      ""Pattern"": ""Timeout"",
      ""PatternType"": ""Text"",
      ""LogLevel"": ""ERROR"",
      ""Priority"": ""Medium"",
      ""Solution"": ""Check the network""
    }
  ]
}";

        /// <summary>
        /// Rule 3.1 is a sub-rule of RuleFile's rule 3. Rule 5 finds "miss" only at ERROR level, so
        /// it never matches the WARN entry. Rule 6 matches only the joined continuation text.
        /// </summary>
        private const string SubRuleFile = @"{""schema"": ""1"", ""rules"": [
  {""RuleID"": ""3.1"", ""Name"": ""SqlTimeout"", ""Pattern"": ""server SQL\\d+"", ""PatternType"": ""Regex"", ""LogLevel"": ""ERROR"", ""Priority"": ""High"", ""Solution"": ""Restart SQL""},
  {""RuleID"": ""4"", ""Name"": ""Cache"", ""Pattern"": ""Cache miss"", ""PatternType"": ""Text"", ""LogLevel"": ""WARN"", ""Priority"": ""Low"", ""Solution"": ""Warm the cache""},
  {""RuleID"": ""5"", ""Name"": ""Miss"", ""Pattern"": ""miss"", ""PatternType"": ""Text"", ""LogLevel"": ""ERROR"", ""Priority"": ""Low"", ""Solution"": ""Wrong level""},
  {""RuleID"": ""6"", ""Name"": ""Open"", ""Pattern"": ""at Db.Connection.Open"", ""PatternType"": ""Text"", ""LogLevel"": ""ERROR"", ""Priority"": ""Medium"", ""Solution"": ""In the stack trace""}]}";

        private static List<Rule> LoadRules(string text)
        {
            // RuleHarvester reads from a path, so the text goes through a temporary file that is
            // deleted after loading.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            var rules = new RuleHarvester().LoadRules(path);
            File.Delete(path);
            return rules;
        }

        // As MainWindow.ParseAndMatch does: the file parsed whole, its entries matched, then sub-rules handled.
        private static List<MatchedExpression> ParseAndMatch(ILogEntryAnalyzer analyzer)
        {
            // Rule 3 and its sub-rule 3.1 come from different files; HandleSubRules pairs them by
            // RuleID alone.
            var rules = LoadRules(RuleFile).Concat(LoadRules(SubRuleFile)).ToList();
            var entries = new List<LogEntry>();
            new LogParser().Parse(Log.Split('\n'), "app.log", entries);
            var matches = analyzer.AnalyzeLine(entries, rules);
            analyzer.HandleSubRules(matches);
            return matches;
        }

        [Fact]
        public void ParseSingleLine_ReadsEachFieldAndKeepsContinuationWhole()
        {
            var entry = new LogParser().ParseSingleLine(Log.Split('\n')[0], "app.log").Single();
            Assert.Equal(new DateTime(2019, 4, 25, 3, 1, 20, 547), entry.DateTime);
            Assert.Equal("[58]", entry.ThreadId);
            Assert.Equal("Db.Connection", entry.Source);
            Assert.Equal(LogLevel.ERROR, entry.LogLevel);
            Assert.Equal("Timeout expired on server SQL01", entry.Message);
            Assert.Equal("app.log", entry.FilePath);

            // A continuation line parsed alone becomes an entry of its own, with its leading
            // spaces kept; only Parse joins it to the entry above.
            var continuation = new LogParser().ParseSingleLine("   at Db.Connection.Open()", "app.log").Single();
            Assert.Equal("   at Db.Connection.Open()", continuation.Message);
            Assert.Equal(new DateTime(1950, 5, 5), continuation.DateTime);
            Assert.Empty(new LogParser().ParseSingleLine("", "app.log"));
        }

        [Fact]
        public void Parse_JoinsStackTraceToEntryAboveAndDropsBlankLines()
        {
            var entries = new List<LogEntry>();
            new LogParser().Parse(Log.Split('\n'), "app.log", entries);
            Assert.Equal(new[] { 1, 3, 5 }, entries.Select(e => e.LineNumber));
            Assert.Equal("Timeout expired on server SQL01\n   at Db.Connection.Open()", entries[0].Message);
            Assert.Equal(new[] { LogLevel.ERROR, LogLevel.WARN, LogLevel.INFO }, entries.Select(e => e.LogLevel));
        }

        [Fact]
        public void LoadRules_ReadsCreateJsonFormat()
        {
            var rule = LoadRules(RuleFile).Single();
            Assert.Equal(new[] { "3", "Timeout", "Timeout", "Text", "Check the network" },
                new[] { rule.RuleID, rule.Name, rule.Pattern, rule.PatternType, rule.Solution });
            Assert.Equal(LogLevel.ERROR, rule.LogLevel);
            Assert.Equal(PriorityLevel.Medium, rule.Priority);
        }

        /// <summary>
        /// Each text fails in a different way: unparseable JSON, no "rules" key, an unknown level
        /// name, and a priority given as a number, which the name-only enum reading rejects.
        /// </summary>
        [Theory]
        [InlineData("not json")]
        [InlineData(@"{""schema"": ""1""}")]
        [InlineData(@"{""rules"": [{""RuleID"": ""1"", ""LogLevel"": ""FATAL"", ""Priority"": ""High""}]}")]
        [InlineData(@"{""rules"": [{""RuleID"": ""1"", ""LogLevel"": ""ERROR"", ""Priority"": ""1""}]}")]
        public void LoadRules_GivesNullForFileThatIsNoRuleFile(string text)
        {
            Assert.Null(LoadRules(text));
        }

        [Fact]
        public void AnalyzeLine_MatchesTextAndRegexOfSameLevel_AndSubRuleReplacesParent()
        {
            var matches = ParseAndMatch(new LogEntryAnalyzer());
            // Entry 1 matches rules 3, 3.1 and 6 in rule order, and entry 3 matches rule 4. Rule 3
            // is then removed because 3.1 matched the same line.
            Assert.Equal(new[] { "3.1", "6", "4" }, matches.Select(m => m.RuleID));
            Assert.Equal(3, matches[2].LineNumber);
            var sub = matches[0];
            Assert.Equal(new object[] { "SqlTimeout", PriorityLevel.High, "Restart SQL", LogLevel.ERROR, "app.log", 1 },
                new object[] { sub.Name, sub.Priority, sub.Solution, sub.LogLevel, sub.FilePath, sub.LineNumber });
            Assert.Equal(new DateTime(2019, 4, 25, 3, 1, 20, 547), sub.DateTime);
            Assert.Equal("Timeout expired on server SQL01\n   at Db.Connection.Open()", sub.Message);
        }

        [Fact]
        public void HandleSubRules_KeepsParentOnOtherLineAndRuleWithLongerId()
        {
            // Nothing is removed: 3.1 is on another line, the b.log match shares only the line
            // number, and "33" does not start with "3.".
            var matches = new List<MatchedExpression>
            {
                new MatchedExpression { RuleID = "3", FilePath = "a.log", LineNumber = 1 },
                new MatchedExpression { RuleID = "3.1", FilePath = "a.log", LineNumber = 2 },
                new MatchedExpression { RuleID = "3", FilePath = "b.log", LineNumber = 2 },
                new MatchedExpression { RuleID = "33", FilePath = "a.log", LineNumber = 1 },
            };
            new LogEntryAnalyzer().HandleSubRules(matches);
            Assert.Equal(4, matches.Count);
        }

        [Fact]
        public void HandleFilters_AppliesEachCriterion()
        {
            var analyzer = new LogEntryAnalyzer();
            var matches = ParseAndMatch(analyzer);
            Func<Filter, IEnumerable<string>> ids = f => analyzer.HandleFilters(matches, f).Select(m => m.RuleID);

            // Only rule 4 is Low. Rule 5, the Low ERROR rule, never matched, so ERROR with Low
            // gives nothing.
            Assert.Equal(new[] { "4" }, ids(new Filter { LogLevel = LogLevel.Any, PriorityLevel = PriorityLevel.Low }));
            Assert.Empty(ids(new Filter { LogLevel = LogLevel.ERROR, PriorityLevel = PriorityLevel.Low }));
            // With PriorityLevel unset the filter asks for High, the enum's first value, so Medium
            // rule 6 drops out. The 23:00 time is ignored because only dates are compared.
            Assert.Equal(new[] { "3.1" }, ids(new Filter { Date = new DateTime(2019, 4, 25, 23, 0, 0), LogLevel = LogLevel.ERROR }));
            // The only High match is on April 25, before the April 26 limit.
            Assert.Empty(ids(new Filter { Date = new DateTime(2019, 4, 26), LogLevel = LogLevel.Any }));
            Assert.Equal(new[] { "3.1" }, ids(new Filter { KeyWord = "SQL01", LogLevel = LogLevel.Any }));
            Assert.Empty(ids(new Filter { KeyWord = "disk", LogLevel = LogLevel.Any }));
        }

        [Fact]
        public void UpdateLogLevelCount_CountsErrorsWarningsAndAll()
        {
            var entries = new List<LogEntry>();
            new LogParser().Parse(Log.Split('\n'), "app.log", entries);
            var counts = new LogEntryAnalyzer().UpdateLogLevelCount(entries);
            // The INFO entry counts only toward the total, and the joined continuation is not a
            // separate entry.
            Assert.Equal(new[] { 1, 1, 3 }, new[] { counts.ErrorCount, counts.WarningCount, counts.TotalCount });
        }
    }
}
