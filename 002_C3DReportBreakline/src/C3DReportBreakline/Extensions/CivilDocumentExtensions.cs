/*
 * Tells whether a Civil 3D drawing's units are meters; any other drawing unit counts as not
 * metric.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using Autodesk.Civil.DatabaseServices;

namespace C3DReportBreakline.Extensions
{
    public static class CivilDocumentExtensions
    {
        public static bool IsMetric(this CivilDocument civDoc)
        {
            return civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Meters;
        }
    }
}
