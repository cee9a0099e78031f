using System.Windows;
using AeccSHPImportExportApp.Settings;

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

        /// <summary>
        /// Replaces the feature line rules being edited with an empty list that is not saved yet.
        /// </summary>
        public static void CreateNewFlSettings(ref FeatureLineSettings flSettings)
        {
            flSettings = new FeatureLineSettings();
        }

        /// <summary>
        /// Replaces the point rules being edited with an empty list that is not saved yet.
        /// </summary>
        public static void CreateNewPtSettings(ref PointSettings ptSettings)
        {
            ptSettings = new PointSettings();
        }
    }
}
