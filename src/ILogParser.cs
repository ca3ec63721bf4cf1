/*
 * Parser contract: entries from one line, or a file's lines added to a given list.
 */
using System.Collections.Generic;
using LogAnalyzerLib;

namespace LogAnalyzerUI
{
    public interface ILogParser
    {
        List<LogEntry> ParseSingleLine(string line, string filePath);
        void Parse(IEnumerable<string> lines, string filePath, List<LogEntry> entryList);
    }
}
