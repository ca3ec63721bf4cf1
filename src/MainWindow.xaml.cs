/*
 * Drives the log analysis window: the user loads rules from a folder of JSON files, picks a folder
 * of .log files, then runs an analysis that parses every file on a background task, counts
 * warnings and errors, and matches the entries against the rules. The shared _statusText gate
 * starts at Loading, and only rule loading sets it to Ready, so log selection and analysis wait
 * for rules. A filter built from the calendar and the filter controls narrows a copy of the last
 * results. Clearing the filter restores those results, and clearing the match list resets the
 * whole window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using AutoUpdaterDotNET;
using LogAnalyzerLib;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace LogAnalyzerUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public enum StatusText
        {
            Loading,
            Ready,
        }

        /// <summary>
        /// Full path of the running assembly; its folder is the fallback whenever a folder dialog
        /// is cancelled.
        /// </summary>
        private static readonly string StrExeFilePath = Assembly.GetExecutingAssembly().Location;

        private readonly string _strWorkPath = Path.GetDirectoryName(StrExeFilePath);

        private readonly ILogParser _logParser;
        private ILogEntryAnalyzer _logEntryAnalyzer;

        private readonly RuleHarvester _ruleHarvester;

        /// <summary>
        /// Null until a date is picked or a filter is created; it is kept between filter runs, so
        /// earlier settings carry over.
        /// </summary>
        private Filter _filter;

        private List<LogEntry> _entryList = new List<LogEntry>();
        private List<Rule> _rules = new List<Rule>();

        private ObservableCollection<Rule> _rulesCollection;

        /// <summary>
        /// Every match from the last analysis; filtering reads a copy of it, and clearing the
        /// filter rebinds the grid to it.
        /// </summary>
        private ObservableCollection<MatchedExpression> _matchedExpressions;

        private string _folderLocation;
        private string[] _ruleFileList;
        private string[] _logFileList;

        private bool _ruleFolderSelected = false;

        private int _errorCount = 0;
        private int _warningCount = 0;
        private int _totalCount = 0;

        /// <summary>
        /// Only PopulateRules sets Ready, so nothing can be analyzed before a rule folder is
        /// loaded.
        /// </summary>
        private StatusText _statusText = StatusText.Loading;

        public MainWindow(ILogParser logParser, ILogEntryAnalyzer logEntryAnalyzer, RuleHarvester ruleHarvester)
        {
            // Starts the library's update check when the window is created.
            AutoUpdater.Start("http://rbsoft.org/updates/AutoUpdaterTest.xml");
            _logEntryAnalyzer = logEntryAnalyzer ?? throw new NullReferenceException(nameof(logEntryAnalyzer));
            _logParser = logParser ?? throw new NullReferenceException(nameof(logParser));
            _ruleHarvester = ruleHarvester ?? throw new NullReferenceException(nameof(ruleHarvester));
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
        }



        private void SelectLogFileBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this._statusText != StatusText.Ready) return;
            var dlg = new CommonOpenFileDialog { IsFolderPicker = true };
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var folder = dlg.FileName;
                LogFolderTxb.Text = "Current Log Folder Path: " + folder;
                _logFileList = Directory.GetFiles(folder, "*.log");
                analyzeBtn.IsEnabled = true;

            }
            else
            {
                // A cancelled dialog falls back to the executable's folder; with no .log file
                // there, a message is shown and the Analyze button is left as it was.
                _logFileList = Directory.GetFiles(_strWorkPath ?? string.Empty, "*.log");
                if (_logFileList.Length == 0)
                {
                    MessageBox.Show("unable to find log files");
                    return;
                }

                LogFolderTxb.Text = "Current Log Folder Path: " + _strWorkPath;
                analyzeBtn.IsEnabled = true;
            }

        }

        internal void UpdateErrorsWarningText()
        {
            _logEntryAnalyzer.UpdateLogLevelCount(_entryList);
            NumErrorsTxb.Text = "# of Errors:";
            NumWarningTxb.Text = "# of Warnings:"; PerErrorsTxb.Text = "% Errors:"; 
            PerWarningTxb.Text = "% Warning:";
            NumErrorsTxb.Text += " " + _errorCount;
            NumWarningTxb.Text += " " + _warningCount;
            // Percentages of all parsed entries, e.g. 3 errors among 12 entries gives 25.
            PerErrorsTxb.Text += " " + ((double)_errorCount / _totalCount *100);
            PerWarningTxb.Text += " " + ((double)_warningCount / _totalCount * 100);
        }
        
        /// <summary>
        /// Loads rules from the chosen folder, or from the executable's folder when the dialog is
        /// cancelled, and then allows adding rules.
        /// </summary>
        private void SelectRuleDirBtn_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog { IsFolderPicker = true };
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                RuleFolderTxb.Text = "Current Rule Folder Path: " + dlg.FileName;
                this._folderLocation = dlg.FileName;
                // A chosen folder with no .json files still loads an empty rule list and sets
                // Ready.
                PopulateRules();
                this._ruleFolderSelected = true;
                addRuleBtn.IsEnabled = true;
            }
            else
            {
                this._folderLocation = _strWorkPath;
                _ruleFileList = Directory.GetFiles(_folderLocation ?? string.Empty, "*.json");
                if (_ruleFileList.Length == 0)
                {
                    MessageBox.Show("unable to find rule files");
                    return;
                }

                RuleFolderTxb.Text = "Current Rule Folder Path: " + _strWorkPath;
                PopulateRules();
                this._ruleFolderSelected = true;
                addRuleBtn.IsEnabled = true;
            }

        }


        /// <summary>
        /// Opens the rule editor for the current rule folder without blocking this window; it does
        /// nothing before a folder is chosen.
        /// </summary>
        private void AddJsonButton(object sender, RoutedEventArgs e)
        {
            if (this._ruleFolderSelected)
            {
                var jsonWindow = new JSONWindow(this._folderLocation, this);
                jsonWindow.Show();
            }
        }

        private void Analyze_Click(object sender, RoutedEventArgs e)
        {
            if (_statusText != StatusText.Ready) return;
            // Set before the task starts, so a second click during the run returns early.
            _statusText = StatusText.Loading;
            LoadingIcon.Visibility = Visibility.Visible;
             // ParseAndMatch reads the files on a thread-pool thread, so the window stays
             // responsive.
             Task.Factory.StartNew(() =>
            {
                ParseAndMatch();

            }).ContinueWith(t =>
                {
                    _statusText = StatusText.Ready;
                    // The continuation runs off the UI thread, so control changes go through
                    // Dispatcher.Invoke.
                    this.Dispatcher?.Invoke(() =>
                    {
                        if (t.IsFaulted)
                        {
                            LoadingIcon.Visibility = Visibility.Hidden;
                            // GetBaseException gives the innermost error, such as one from the
                            // parser or the file reader, rather than the AggregateException
                            // wrapper.
                            MessageBox.Show("unable to analyze the log files: " + t.Exception?.GetBaseException().Message);
                            return;
                        }
                       FilterTab.IsEnabled = true;
                       LoadingIcon.Visibility = Visibility.Hidden;
                       MatchGrid.ItemsSource = _matchedExpressions;
                        // Each row gets a double-click handler that opens the matched line in the
                        // editor.
                        Style style = new Style(typeof(DataGridRow));
                        style.Setters.Add(new EventSetter(DataGridRow.MouseDoubleClickEvent, new MouseButtonEventHandler(Row_DoubleClick_OpenLogFile)));
                        MatchGrid.RowStyle = style;
                        ClearMatchListBtn.IsEnabled = true;
                        UpdateErrorsWarningText();
                    });
                });
        }

        /// <summary>
        /// Opens the matched entry's file in the editor at its line; rows holding anything other
        /// than a MatchedExpression are ignored.
        /// </summary>
        private void Row_DoubleClick_OpenLogFile(object sender, MouseButtonEventArgs e)
        {

            if (!(sender is DataGridRow row)) return;
            if (row.Item.GetType() != typeof(MatchedExpression)) return;

            var match = (MatchedExpression)row.Item;
            var lineNumber = match.LineNumber;
            var arguments = "\"" + match.FilePath + "\" -n" + lineNumber;
            
            var process = new System.Diagnostics.Process();
            // The editor path is fixed; Start throws Win32Exception when no executable is there,
            // and that exception is caught below.
            var info = new System.Diagnostics.ProcessStartInfo("C:\\Program Files (x86)\\Notepad++\\notepad++.exe")
            {
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                FileName = "C:\\Program Files (x86)\\Notepad++\\notepad++.exe",
                Arguments = arguments
            };
            process.StartInfo = info;
            try
            {
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show("unable to open the log file in Notepad++: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns the window to its starting state: results, entries and rules are emptied, and
        /// the analyzer is replaced with a fresh one.
        /// </summary>
        private void Clear_MatchList_Click(object sender, RoutedEventArgs e)
        {
            _logEntryAnalyzer = new LogEntryAnalyzer();
            // Cleared in place, so the grid bound to this collection empties with it.
            _matchedExpressions.Clear();
            _entryList.Clear();
            _rulesCollection.Clear();
            _rules.Clear();
            RuleTab.IsEnabled = false;
            MatchGrid.DataContext = null;
            NumErrorsTxb.Text = "# of Errors:";
            // Back to Loading, so logs cannot be picked or analyzed until a rule folder is loaded
            // again.
            NumWarningTxb.Text = "# of Warnings:"; PerErrorsTxb.Text = "% Errors:"; PerWarningTxb.Text = "% Warning:"; _statusText = StatusText.Loading;
            LogFolderTxb.Text = "Current Log Folder Path: ";
            RuleFolderTxb.Text = "Current Rule Folder Path: ";
            MatchGrid.ItemsSource = _matchedExpressions;
            FilterTab.IsEnabled = false;
            _ruleFolderSelected = false;
            RuleTab.IsEnabled = false;
            analyzeBtn.IsEnabled = false;
            ClearMatchListBtn.IsEnabled = false;
        }

        /// <summary>
        /// Parses every selected log file, tallies levels across all files, and collects rule
        /// matches per file before one sub-rule pass over all of them.
        /// </summary>
        private void ParseAndMatch()
        {
            var matchedExpressions = new List<MatchedExpression>();
            // Counts restart at zero, so a second run does not add to the first.
            _errorCount = 0;
            _warningCount = 0;
            _totalCount = 0;
            foreach (var filepath in _logFileList)
            {
                // Parse joins each continuation line, such as a stack trace, to the entry above it
                // and numbers each entry by its line in the file. ReadLines closes the file, also
                // when a line throws.
                var entries = new List<LogEntry>();
                _logParser.Parse(File.ReadLines(filepath), filepath, entries);
                foreach (var entry in entries)
                {
                    // Levels other than WARN and ERROR only add to the total.
                    if (entry.LogLevel == LogLevel.WARN)
                    {
                        _warningCount++;
                    }
                    else if (entry.LogLevel == LogLevel.ERROR)
                    {
                        _errorCount++;
                    }
                    _totalCount++;
                }
                matchedExpressions.AddRange(_logEntryAnalyzer.AnalyzeLine(entries, _rules));
            }

            // Sub-rules run once after all files, so they see the matches from every file
            // together.
            _logEntryAnalyzer.HandleSubRules(matchedExpressions);
            // Assigned on the worker thread; the continuation reads it only after the task ends.
            _matchedExpressions = new ObservableCollection<MatchedExpression>(matchedExpressions);
        }

        /// <summary>
        /// Replaces the rule list with the rules from every .json file in the rule folder, then
        /// marks the window Ready and shows the rules.
        /// </summary>
        internal void PopulateRules()
        {
            _ruleFileList = Directory.GetFiles(this._folderLocation, "*.json");
            _rules.Clear();

            foreach (var rule in _ruleFileList)
            {
                if (_ruleHarvester.LoadRules(rule) != null)
                    _rules.AddRange(_ruleHarvester.LoadRules(rule));
            }

            // A new collection is built, so the grid must be rebound, as the last line does.
            if (_rules != null) _rulesCollection = new ObservableCollection<Rule>(_rules);
            _statusText = StatusText.Ready;
            RuleTab.IsEnabled = true;
            RuleGrid.ItemsSource = _rulesCollection;

        }

        /// <summary>
        /// Starts a new filter from the picked date and drops earlier filter settings; a future
        /// date becomes today, so picking tomorrow stores today.
        /// </summary>
        private void Calendar_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            _filter = new Filter
            {
                Date = Calendar.SelectedDate
            };
            if (_filter.Date.HasValue && DateTime.Compare(_filter.Date.Value, DateTime.Today) > 0)
                _filter.Date = DateTime.Today;
        }

        /// <summary>
        /// Builds the filter from the controls and shows the matches that pass it, along with a
        /// summary of the settings.
        /// </summary>
        private void CreateFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            var logLevel = LogLevelLevelBox.Text;
            var priorityLevel = PriorityLevelBox.Text;
            var keyWords = KeyWordTxt.Text;

            if (_filter == null)
            {
                _filter = new Filter();
                _filter.Date = DateTime.Today;
            }

            // An empty box or ALL means any level, and the box is set to show ALL.
            if (logLevel != "" && logLevel != "ALL")
            {
                _filter.LogLevel = LogParser.GetLogLevel(logLevel);
            }
            else
            {
                logLevel = "ALL";
                LogLevelLevelBox.Text = "ALL";
                _filter.LogLevel = LogLevel.Any;
            }

            if (priorityLevel != "")
            {
                // Text other than High, Medium or Low leaves the filter's priority as it was.
                switch (priorityLevel)
                {
                    case "High":
                        _filter.PriorityLevel = PriorityLevel.High;
                        break;
                    case "Medium":
                        _filter.PriorityLevel = PriorityLevel.Medium;
                        break;
                    case "Low":
                        _filter.PriorityLevel = PriorityLevel.Low;
                        break;
                }
            }
            else
            {
                // An empty box is only filled with High for display; the filter's priority is not
                // set here.
                PriorityLevelBox.Text = "High";
                priorityLevel = "High";
            }
            FilterTxb.Text = "";
            if (keyWords != "")
                _filter.KeyWord = keyWords;

            if (_filter.Date != null)
            {
                FilterTxb.Text += _filter.Date + " to " + DateTime.Today;
            }
            else
            {
                _filter.Date = DateTime.Today;
                FilterTxb.Text += _filter.Date + " to " + DateTime.Today;
            }

            if (logLevel != "") FilterTxb.Text += "\nLog Level: " + logLevel;
            if (priorityLevel != null) FilterTxb.Text += "\nPriority: " + priorityLevel;
            if (keyWords != "") FilterTxb.Text += "\nKey Words: " + keyWords;

            // Filtering works on a copy, so the full results stay in _matchedExpressions for
            // ClearFilterBtn.
            MatchGrid.ItemsSource =
                new ObservableCollection<MatchedExpression>(
                    _logEntryAnalyzer.HandleFilters(_matchedExpressions.ToList(), _filter));

        }

        /// <summary>
        /// Rebinds the grid to the full results, empties the controls and starts a blank filter,
        /// whose missing date becomes today on the next filter.
        /// </summary>
        private void ClearFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            MatchGrid.ItemsSource = _matchedExpressions;
            FilterTxb.Text = "";
            LogLevelLevelBox.Text = "";
            PriorityLevelBox.Text = "";
            KeyWordTxt.Text = "";
            _filter = new Filter();
        }
    }
}
