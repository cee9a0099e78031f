using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Utilities;

namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// Values as the palette shows them: in the drawing's units, precision, rounding and sign
    /// (the point settings' ambient formats), through the report formatter of part 003.
    /// </summary>
    public static class Formatter
    {
        private static SettingsAmbient Ambient => CivilApplication.ActiveDocument?.Settings.GetSettings<SettingsPoint>() ?? new SettingsPoint();

        public static string FormatCoordinate(this double value)
        {
            return FormatLinear(value, Ambient.Coordinate);
        }

        public static string FormatElevation(this double value)
        {
            return FormatLinear(value, Ambient.Elevation);
        }

        public static string FormatDistance(this double value)
        {
            return FormatLinear(value, Ambient.Distance);
        }

        public static string FormatArea(this double value)
        {
            SettingsUnitFormat<AreaUnitType> f = Ambient.Area;
            return ReportFormat.FormatArea(value, f.Unit.Value, f.Precision.Value, f.Rounding.Value, f.Sign.Value, true);
        }

        public static string FormatGrade(this double value)
        {
            SettingsGradeSlopeFormat f = Ambient.GradeSlope;
            return ReportFormat.FormatGrade(value, f.Format.Value, f.Precision.Value, f.Rounding.Value, f.Sign.Value);
        }

        private static string FormatLinear(double value, SettingsUnitFormat<LinearUnitType> f)
        {
            return ReportFormat.FormatDistance(value, f.Unit.Value, f.Precision.Value, f.Rounding.Value, f.Sign.Value, true);
        }
    }
}
