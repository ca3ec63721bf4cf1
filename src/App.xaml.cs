using System.Windows;
using LogAnalyzerLib;

namespace LogAnalyzerUI
{
    /// <summary>
    /// This class launches the GUI from startup.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Creates a new instance of MainWindow and references all of the
        /// appropriate dependencies, then displays it.
        /// </summary>
        private void OnStartUp(object sender, StartupEventArgs e)
        {
            // Dependency injection
            MainWindow mw = new MainWindow(new LogParser(), new LogEntryAnalyzer(), new RuleHarvester());
            // No StartupUri is set, so this window is the only entry point. It is built with the
            // parser, analyzer and rule harvester it depends on.
            mw.Show();
        }
    }
}
