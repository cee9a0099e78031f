using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.UI.Utilities
{
    /// <summary>
    /// Opens the rule windows on a settings file for the edit commands and the setting sets.
    /// </summary>
    public static class AeccSHPHelper
    {
        /// <summary>
        /// Edits the feature line rules of the file ("" for new rules). On OK they are saved (Save As
        /// when they have no file yet) and the file saved is returned; "" when cancelled.
        /// </summary>
        public static string GetFeatureLineSettings(string fileName)
        {
            FeatureLineSettings flSettings = null;
            DrawingSettings dwgSettings = null;
            FeatureLineSettings.GetFeatureLineSettingsWindowInfo(fileName, ref flSettings, ref dwgSettings);
            var window = new FeatureLineSettingsWindow(flSettings, dwgSettings);
            if (!window.ShowModalWindow())
            {
                return "";
            }
            // New and Open in the window replace the rules, so they are read back from it.
            flSettings = (FeatureLineSettings)window.DataContext;
            if (flSettings.ShouldSaveAs)
            {
                FeatureLineSettings.SaveAsFlSettingsFile(flSettings);
            }
            else
            {
                FeatureLineSettings.SaveFlSettingsFile(flSettings);
            }
            return flSettings.ShouldSaveAs ? "" : flSettings.FileNameAndPath;
        }

        /// <summary>
        /// Edits the point rules of the file ("" for new rules), as GetFeatureLineSettings does.
        /// </summary>
        public static string GetPointSettings(string fileName)
        {
            PointSettings ptSettings = null;
            DrawingSettings dwgSettings = null;
            PointSettings.GetPointSettingsWindowInfo(fileName, ref ptSettings, ref dwgSettings);
            var window = new PointSettingsWindow(ptSettings, dwgSettings);
            if (!window.ShowModalWindow())
            {
                return "";
            }
            ptSettings = (PointSettings)window.DataContext;
            if (ptSettings.ShouldSaveAs)
            {
                PointSettings.SaveAsPtSettingsFile(ptSettings);
            }
            else
            {
                PointSettings.SavePtSettingsFile(ptSettings);
            }
            return ptSettings.ShouldSaveAs ? "" : ptSettings.FileNameAndPath;
        }
    }
}
