using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Extensions;

namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// Values as the palette shows them: in the drawing's units, precision, rounding and sign
    /// (the point settings' ambient formats), through the settings formats of part 003.
    /// </summary>
    public static class Formatter
    {
        private static SettingsAmbient Ambient => CivilApplication.ActiveDocument?.Settings.GetSettings<SettingsPoint>() ?? new SettingsPoint();

        public static string FormatCoordinate(this double value)
        {
            return Ambient.GetCoordinateFormat(value);
        }

        public static string FormatElevation(this double value)
        {
            return Ambient.GetElevationFormat(value);
        }

        public static string FormatDistance(this double value)
        {
            return Ambient.GetDistanceFormat(value);
        }

        public static string FormatArea(this double value)
        {
            return Ambient.GetAreaFormat(value);
        }

        public static string FormatGrade(this double value)
        {
            return Ambient.GetGradeSlopeFormat(value);
        }
    }
}
