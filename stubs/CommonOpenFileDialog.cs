// Stand-in for WindowsAPICodePack, which the NuGet registry here does not serve: only the folder
// picker that MainWindow uses, handing on to the Windows Forms folder dialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How the user closed a dialog.
    /// </summary>
    public enum CommonFileDialogResult
    {
        Ok,
        Cancel,
    }

    /// <summary>
    /// A dialog in which the user picks a folder.
    /// </summary>
    public class CommonOpenFileDialog
    {
        /// <summary>
        /// Whether a folder is picked; this stand-in always picks one.
        /// </summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>
        /// The path of the picked folder.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Shows the dialog and waits for the user to pick a folder or to cancel.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
