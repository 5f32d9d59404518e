using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using MD_CD_PST_Rename.Interfaces;

namespace MD_CD_PST_Rename.Services
{
    /// <summary>
    /// Windows Forms' folder dialog, owned by the WPF window passed in.
    /// </summary>
    public class FolderBrowserService : IFolderBrowserService
    {
        /// <summary>
        /// Returns the chosen folder, or an empty string when the dialog is cancelled.
        /// </summary>
        public string BrowseForFolder(string title, string path, object ownerWindow)
        {
            using (var dialog = new FolderBrowserDialog { Description = title, SelectedPath = path ?? string.Empty })
            {
                System.Windows.Forms.IWin32Window owner = ownerWindow is Window window ? new WindowOwner(window) : null;
                return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedPath : string.Empty;
            }
        }

        private class WindowOwner : System.Windows.Forms.IWin32Window
        {
            public WindowOwner(Window window)
            {
                this.Handle = new WindowInteropHelper(window).Handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
