using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LogAnalyzerLib;

namespace LogAnalyzerUI
{
    /// <summary>
    /// This class loads a .Log file and returns a list of LogEntries.
    /// </summary>
    public class LogParser : ILogParser
    {
        // Regex for Date (e.g. 04-25-19)
        private readonly Regex rgDate = new Regex(@"\d\d-\d\d-\d\d");

        // Regex for Time (e.g. 03:01:20.547)
        private readonly Regex rgTime = new Regex(@"\d\d[:]\d\d[:]\d\d[.]\d\d\d");

        // Regex for ThreadID (e.g. [58])
        private readonly Regex rgThreadID = new Regex(@"[[]\d*[\]]");

        // Regex for source text between tid and log level
        private readonly Regex rgSource = new Regex(@"-\s.*[^\s-]\s-");

        // Regex for LogLevel (e.g. INFO)
        private readonly Regex rgLogLevel = new Regex(@"\s*[A-Z]+\s*-");

        // The current log file path
        private string _filePath;

        /// <summary>
        /// Parses a single line from a log file.
        /// </summary>
        /// <param name="lineEntry">
        /// The entry to be Parsed.
        /// </param>
        /// <returns>
        /// A LogEntry instantiated using the parsed data.
        /// </returns>
        private LogEntry ParseLine(string lineEntry)
        {
            // Find the date, time, thread number, and logLevel 
            var date = rgDate.Match(lineEntry).ToString();
            var time = rgTime.Match(lineEntry).ToString();
            var tid = rgThreadID.Match(lineEntry).ToString();
            var source = rgSource.Match(lineEntry).ToString();
            var logLevel = GetLogLevel(rgLogLevel.Match(lineEntry).ToString());
            // Each separator that the regexes above leave out is counted in the trailing 2. If the
            // line layout changes, this offset will cut into the message or keep part of the
            // level.
            int offset = date.Length + time.Length + tid.Length + source.Length + rgLogLevel.Match(lineEntry).ToString().Length + 2;

            string message = "";
            DateTime dateTime;

            // A line without all four of date, time, thread ID and source is treated as a
            // continuation line. Its whole text becomes the message, with ThreadId or Source left
            // empty for CleanEntryList to find.
            if (date != "" && source != "" && tid != "" && time != "")
            {
                // ParseExact throws FormatException if the date or time text does not form a valid
                // calendar moment, for example month 13.
                dateTime = DateTime.ParseExact(date + " " + time, "MM-dd-yy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Assemble the single line log message
                message = lineEntry.Substring(offset);
                message = message.Trim();

                // Trim the source    
                source = source.Remove(0, 2);
                // This drops the "- " prefix and " -" suffix that rgSource captures. The two
                // removals are only safe because the source match is non-empty.
                source = source.Remove(source.Length - 2, 2);
            }
            else
            {
                // Default to 1950 for bad date formats
                dateTime = new DateTime(1950, 5, 5);
                message = lineEntry;
            }

            // Convert to LogEntry
            return new LogEntry
            {
                DateTime = dateTime,
                ThreadId = tid,
                Source = source,
                LogLevel = logLevel,
                Message = message,
                FilePath = _filePath
            };
        }

        /// <summary>
        /// Removes the first blank entry in the list and extra blank lines
        /// in a multiline entry or any instances where we didn't have a tid and a source tags. 
        /// </summary>
        /// <param name="lineEntryList"></param>
        /// <returns></returns>
        private static List<LogEntry> CleanEntryList(List<LogEntry> lineEntryList)
        {
            Regex rgPrePadding = new Regex("[^-]*");


            for (int i = 0; i < lineEntryList.Count; i++)
            {
                // Numbers are assigned before any removal or merge. LineNumber therefore stays the
                // position in the source file, not in the final list.
                lineEntryList[i].LineNumber = i + 1;
            }
            for (int i = 0; i < lineEntryList.Count; i++)
            {

                // This drops entries whose message is empty or starts with '-'. After a removal, i
                // points back at the entry before it, and the loop goes on with the entry after it.
                if (rgPrePadding.Match(lineEntryList[i].Message).ToString() == "" || lineEntryList[i] == null)
                {
                    lineEntryList.RemoveAt(i);
                    i--;
                }
                // Index 0 has no earlier entry to merge into, so a continuation line at the start
                // of the list is kept as a standalone entry.
                if (i > 0 && i < lineEntryList.Count)
                {
                    if (lineEntryList[i].ThreadId == "" || lineEntryList[i].Source == "")
                    {
                        // The continuation text is appended to the previous entry after a newline,
                        // so a multi-line stack trace ends up as a single entry.
                        lineEntryList[i - 1].Message += "\n";
                        lineEntryList[i - 1].Message += lineEntryList[i].Message;
                        lineEntryList.RemoveAt(i);
                        i--;
                    }
                }
            }
            return lineEntryList;
        }

        /// <summary>
        /// Gets the log level.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        internal static LogLevel GetLogLevel(string entry)
        {
            // Levels are checked in this order, so a string that contains several level names
            // resolves to the first one that matches here.
            if (entry.Contains("ERROR")) return LogLevel.ERROR;
            if (entry.Contains("DEBUG")) return LogLevel.DEBUG;
            if (entry.Contains("INFO")) return LogLevel.INFO;
            if (entry.Contains("WARN")) return LogLevel.WARN;
            return LogLevel.UNKNOWN;
        }

        /// <summary>
        /// For Client use to parse and add the last line of a newly changed log file.
        /// </summary>
        /// <param name="line">a string representing a single line in the log file</param>
        /// <param name="filePath">the path of the current log file</param>
        /// <returns></returns>
        public List<LogEntry> ParseSingleLine(string line, string filePath)
        {
            List<LogEntry> newEntry = new List<LogEntry>();
            _filePath = filePath;
            newEntry.Add(ParseLine(line));
            // A single line has no previous entry to join onto. Even if it is a continuation line,
            // it is returned on its own, or removed if its message is empty or starts with '-'.
            return CleanEntryList(newEntry);
        }

        /// <summary>
        /// The Parse function retrieves a LogEntry for each log entry in the provided lines and adds each one into
        /// the provided list of LogEntries.
        /// </summary>
        /// <param name="lines">
        /// The log file's contents, split by line.
        /// </param>
        /// <param name="filePath">
        /// The current log file's filepath.
        /// </param>
        /// <param name="entryList">
        /// The list that receives all log entries parsed from the provided lines.
        /// </param>
        public void Parse(IEnumerable<string> lines, string filePath, List<LogEntry> entryList)
        {
            // _filePath is instance state read by ParseLine. Parse calls on one instance must not
            // overlap.
            _filePath = filePath;
            // ToList forces the lazy Select to run here, while _filePath still holds this file's
            // path.
            entryList.AddRange(CleanEntryList(lines.Select(ParseLine).ToList()));
        }
    }
}
