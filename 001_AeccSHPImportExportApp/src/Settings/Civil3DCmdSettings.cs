using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// The drawing's own command settings that the import falls back on.
    /// </summary>
    public static class Civil3DCmdSettings
    {
        /// <summary>
        /// The name template of the drawing's Create Feature Lines command.
        /// </summary>
        public static string CreateFeatureLinesNameFormat =>
            CivilApplication.ActiveDocument.Settings.GetSettings<SettingsCmdCreateFeatureLines>().NameFormat.FeatureLine.Value;
    }
}
