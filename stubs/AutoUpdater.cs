// Stand-in for AutoUpdater.NET, which the NuGet registry here does not serve: only the
// AutoUpdater.Start that MainWindow calls.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// Checks an update feed for a newer version of the running program.
    /// </summary>
    public static class AutoUpdater
    {
        /// <summary>
        /// Reads the update feed at appCastUrl in the background. When its item/version is newer
        /// than the running program's, asks the user whether to open its item/url. A feed that
        /// can't be reached or read is let go.
        /// </summary>
        /// <param name="appCastUrl">the address of the update feed XML</param>
        public static void Start(string appCastUrl)
        {
            var current = Assembly.GetEntryAssembly()?.GetName().Version;
            Task.Run(() =>
            {
                try
                {
                    string feed;
                    using (var client = new WebClient())
                    {
                        feed = client.DownloadString(appCastUrl);
                    }
                    var item = XDocument.Parse(feed).Descendants("item").First();
                    var version = new Version((string)item.Element("version"));
                    var url = (string)item.Element("url");
                    if (version > current
                        && MessageBox.Show("Version " + version + " is available. Open " + url + "?", "Update",
                            MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        Process.Start(url);
                    }
                }
                catch (Exception)
                {
                    // No update check is not a reason to keep the program from working.
                }
            });
        }
    }
}
