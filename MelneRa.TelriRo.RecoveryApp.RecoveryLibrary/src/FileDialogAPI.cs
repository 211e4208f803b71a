using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.Win32FileDialog
{
    /// <summary>
    /// Folder chooser for the wizard. Returns the chosen folder, or CancelledFolder when the user
    /// cancels. A dialog that cannot be shown counts as a cancel, since the callers loop on any
    /// other answer.
    /// </summary>
    public static class FileDialogAPI
    {
        /// <summary>
        /// What the callers compare with to learn that the user pressed Cancel.
        /// </summary>
        public const string CancelledFolder = "<<UNKNOWN FOLDER>>";

        public static string GetFolderNameFromUser(string title, string caption, string initialPath, IntPtr owner)
        {
            return ShowFolderDialog(title, caption, initialPath, owner);
        }

        /// <summary>
        /// Same dialog, opened where the TelriRo backup folder is looked for (initialPath).
        /// </summary>
        public static string GetTelriRoFolderNameFromUser(string title, string caption, string initialPath, IntPtr owner)
        {
            return ShowFolderDialog(title, caption, initialPath, owner);
        }

        private static string ShowFolderDialog(string title, string caption, string initialPath, IntPtr owner)
        {
            try
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    // The Windows Forms dialog has one text line above the tree; it shows the
                    // title and the caption.
                    dialog.Description = title + "\n" + caption;
                    dialog.ShowNewFolderButton = true;
                    if (!String.IsNullOrEmpty(initialPath) && System.IO.Directory.Exists(initialPath))
                    {
                        dialog.SelectedPath = initialPath;
                    }
                    System.Windows.Forms.DialogResult result = dialog.ShowDialog(new OwnerWindow(owner));
                    if (result != System.Windows.Forms.DialogResult.OK)
                    {
                        return CancelledFolder;
                    }
                    return dialog.SelectedPath;
                }
            }
            catch (Exception)
            {
                return CancelledFolder;
            }
        }

        private class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;

            public OwnerWindow(IntPtr handle)
            {
                _handle = handle;
            }

            public IntPtr Handle { get { return _handle; } }
        }
    }
}
