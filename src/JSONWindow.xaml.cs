/*
 * Collects a rule's fields from this window's inputs, writes them as an indented JSON file in the
 * folder given at construction, and then has the owning MainWindow reload its rules. SubmitJSON
 * copies the box texts into fields before calling CreateJSON, which reads only those fields, so
 * that order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace LogAnalyzerUI
{
    /// <summary>
    /// Interaction logic for JSONWindow.xaml
    /// </summary>
    public partial class JSONWindow : Window
    {
        /// <summary>
        /// These seven fields hold the last submitted values. SubmitJSON sets them and CreateJSON
        /// reads them.
        /// </summary>
        private string ruleID;
        private string ruleName;
        private string pattern;
        private string patternType;
        private string logLevel;
        private string priority;
        private string solution;

        /// <summary>
        /// This is the folder that receives rule files. CreateJSON joins it to the file name with a
        /// backslash.
        /// </summary>
        private string ruleFolder;

        /// <summary>
        /// After each successful write, this window's PopulateRules is called so the new rule shows
        /// up.
        /// </summary>
        private MainWindow _mainWindow;

        public JSONWindow(string folder, MainWindow mainWindow)
        {
            ruleFolder = folder;
            _mainWindow = mainWindow;
            InitializeComponent();
        }

        private void SubmitJSON(object sender, RoutedEventArgs e)
        {
            ruleID = RuleIDBox.Text;
            ruleName = RuleNameBox.Text;
            pattern = PatternBox.Text;
            patternType = PatternTypeBox.Text;
            logLevel = LogLevelBox.Text;
            priority = PriorityBox.Text;
            solution = SolutionBox.Text;

            try
            {
                CreateJSON();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                MessageBox.Show("unable to create the rule file: " + ex.Message);
                return;
            }

            // This runs only if CreateJSON wrote the file. A file that can't be written skips the
            // confirmation, the field reset and the rule refresh.
            RuleCreationLbl.Content = "Rule: " + ruleID + " was successfully created";
            RuleCreationLbl.Visibility = Visibility.Visible;

            RuleNameBox.Clear();
            RuleIDBox.Clear();
            PatternBox.Clear();
            // Setting SelectedIndex to -1 clears the choice in the pattern type and log level
            // selectors, rather than clearing their text.
            PatternTypeBox.SelectedIndex = -1;
            LogLevelBox.SelectedIndex = -1;
            PriorityBox.Clear();
            SolutionBox.Clear();

            _mainWindow.PopulateRules();
        }

        private void ExitJSON(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CreateJSON()
        {
            // The single rule is wrapped in a one-element array, so the output has the shape
            // {"schema":"1","rules":[{"RuleID":...}]}.
            Dictionary<string,string>[] ruleDictionary
              = new Dictionary<string,string>[] {
              new Dictionary<string,string>
              { {"RuleID", ruleID},
                { "Name", ruleName},
                { "Pattern", pattern},
                { "PatternType", patternType},
                { "LogLevel", logLevel},
                { "Priority", priority},
                { "Solution", solution }
              }
              };

            var dict = new Dictionary<string, object>
            {
                { "schema", "1"},
                {  "rules", ruleDictionary }

            };

            //Remove whitespace from file name
            ruleName = new string(ruleName.Where(c => !Char.IsWhiteSpace(c)).ToArray());

            string jsonString = JsonConvert.SerializeObject(dict);

            // SerializeObject produces compact text. Parsing it back into a JToken and formatting
            // it as Indented gives the multi-line file content.
            var parsedJson = JToken.Parse(jsonString);

            var beautified = parsedJson.ToString(Formatting.Indented);

            // The name with its whitespace stripped becomes the file name. For example, "Disk
            // Full" is written as DiskFull.json, and an existing file with that name is
            // overwritten.
            System.IO.File.WriteAllText(ruleFolder + "\\" + ruleName + ".json", beautified);
        }
    }
}
