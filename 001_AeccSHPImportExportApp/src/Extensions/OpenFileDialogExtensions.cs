using System.Windows.Forms;

namespace AeccSHPImportExportApp.Extensions
{
    using AeccSHPImportExportApp.Utilities;
    using static Autodesk.AutoCAD.Runtime.Variable;

    public static class OpenFileDialogExtensions
    {
        /// <summary>
        /// Gets the initial directory.
        /// </summary>
        /// <param name="openDialog">The open dialog.</param>
        /// <param name="key">The key.</param>
        public static void GetInitialDirectoryAndApply(this OpenFileDialog openDialog, string key)
        {
            if (openDialog == null)
            {
                return;
            }

            // An unset key reads back as empty, and the dialog then keeps its own initial
            // directory.
            string openPathUsr = (string)CommandSettings.GetValue(key, "", StorageType.User);

            if (!string.IsNullOrEmpty(openPathUsr))
            {
                openDialog.InitialDirectory = openPathUsr;
            }

            
        }

        /// <summary>
        /// Saves the initial directory.
        /// </summary>
        /// <param name="openDialog">The open dialog.</param>
        /// <param name="key">The key.</param>
        /// <param name="folderLocation">The folder location.</param>
        public static void SaveInitialDirectory(this OpenFileDialog openDialog, string key, string folderLocation)
        {
            // Stored per user under key, the same place GetInitialDirectoryAndApply reads from.
            CommandSettings.SetValue(key, folderLocation, StorageType.User);
        }
    }
}
