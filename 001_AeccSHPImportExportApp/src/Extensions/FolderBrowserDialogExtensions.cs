using System.Windows.Forms;

namespace AeccSHPImportExportApp.Extensions
{
    using AeccSHPImportExportApp.Utilities;
    using static Autodesk.AutoCAD.Runtime.Variable;

    public static class FolderBrowserDialogExtensions
    {
        /// <summary>
        /// Saves the initial directory.
        /// </summary>
        /// <param name="openDialog">The open dialog.</param>
        /// <param name="key">The key.</param>
        /// <param name="folderLocation">The folder location.</param>
        public static void SaveInitialDirectory(this FolderBrowserDialog openDialog, string key, string folderLocation)
        {
            // The dialog instance is not used; the folder is stored per user under key.
            CommandSettings.SetValue(key, folderLocation, StorageType.User);
        }
    }
}
