// Stand-in for the Windows API Code Pack's folder picker (Microsoft.WindowsAPICodePack.Dialogs). The
// real one needs the Windows shell; this one hands the work on to Windows Forms' FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool EnsureReadOnly { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool Multiselect { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = InitialDirectory;
                dialog.Description = Title;
                dialog.ShowNewFolderButton = !EnsurePathExists;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        /// <summary>
        /// ShowDialog already disposes the FolderBrowserDialog it opens, so nothing is left to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
