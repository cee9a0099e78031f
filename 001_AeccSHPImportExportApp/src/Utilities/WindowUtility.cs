using System.Windows;

namespace AeccSHPImportExportApp.Utilities
{
    public static class WindowUtility
    {
        /// <summary>
        /// Shows the window modally through the host; true only when it was closed with OK.
        /// </summary>
        public static bool ShowModalWindow(this Window window)
        {
            return Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(window) == true;
        }
    }
}
