/*
 * Formats a double as display text using the drawing's Civil 3D ambient settings, so that values
 * follow the unit, precision, rounding, sign and format chosen in the drawing. Each method reads
 * one settings group from the SettingsAmbient it extends. It then hands the value and that group's
 * properties to the matching ReportFormat helper, and keeps no state between calls. Distance-like
 * groups share FormatDistance and angle-like groups share FormatAngle. Unitless values are only
 * rounded.
 */
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Extensions
{
  public static class SettingsAmbientExtensions
  {
    /// <summary>
    /// Volume passes its group's unit, precision, rounding and sign plus a trailing true, the same
    /// argument shape used by the distance, dimension, coordinate and area calls.
    /// </summary>
    public static string GetVolumeFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatVolume(dVal, ambSettings.Volume.Unit.Value, ambSettings.Volume.Precision.Value, ambSettings.Volume.Rounding.Value, ambSettings.Volume.Sign.Value, true);
    }

    /// <summary>
    /// Rotation has no group of its own and reads the Angle group, so it formats exactly like
    /// GetAngleFormat and GetAzimuthFormat; changing Angle settings changes all three.
    /// </summary>
    public static string GetRotationFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatAngle(dVal, ambSettings.Angle.Unit.Value, ambSettings.Angle.Precision.Value, ambSettings.Angle.Rounding.Value, ambSettings.Angle.Format.Value, ambSettings.Angle.Sign.Value);
    }

    /// <summary>
    /// Percent values take the Unitless precision and rounding and go through RoundVal with no
    /// unit, so the output matches GetUnitlessFormat for the same input.
    /// </summary>
    public static string GetPercentFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.RoundVal(dVal, ambSettings.Unitless.Precision.Value, ambSettings.Unitless.Rounding.Value);
    }

    /// <summary>
    /// Latitude and longitude read their own LatLong group, including its format, so they can be
    /// shown differently from plain angles.
    /// </summary>
    public static string GetLatLongFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatAngle(dVal, ambSettings.LatLong.Unit.Value, ambSettings.LatLong.Precision.Value, ambSettings.LatLong.Rounding.Value, ambSettings.LatLong.Format.Value, ambSettings.LatLong.Sign.Value);
    }

    /// <summary>
    /// Grade and slope pass a format instead of a unit, and unlike the distance, area and volume
    /// calls they pass no trailing flag.
    /// </summary>
    public static string GetGradeSlopeFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatGrade(dVal, ambSettings.GradeSlope.Format.Value, ambSettings.GradeSlope.Precision.Value, ambSettings.GradeSlope.Rounding.Value, ambSettings.GradeSlope.Sign.Value);
    }

    public static string GetElevationFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatDistance(dVal, ambSettings.Elevation.Unit.Value, ambSettings.Elevation.Precision.Value, ambSettings.Elevation.Rounding.Value, ambSettings.Elevation.Sign.Value, true);
    }

    public static string GetUnitlessFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.RoundVal(dVal, ambSettings.Unitless.Precision.Value, ambSettings.Unitless.Rounding.Value);
    }

    public static string GetDistanceFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatDistance(dVal, ambSettings.Distance.Unit.Value, ambSettings.Distance.Precision.Value, ambSettings.Distance.Rounding.Value, ambSettings.Distance.Sign.Value, true);
    }

    /// <summary>
    /// Direction reads its own Direction group, whereas azimuth reads the Angle group.
    /// </summary>
    public static string GetDirectionFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatAngle(dVal, ambSettings.Direction.Unit.Value, ambSettings.Direction.Precision.Value, ambSettings.Direction.Rounding.Value, ambSettings.Direction.Format.Value, ambSettings.Direction.Sign.Value);
    }

    public static string GetDimensionFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatDistance(dVal, ambSettings.Dimension.Unit.Value, ambSettings.Dimension.Precision.Value, ambSettings.Dimension.Rounding.Value, ambSettings.Dimension.Sign.Value, true);
    }

    public static string GetCoordinateFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatDistance(dVal, ambSettings.Coordinate.Unit.Value, ambSettings.Coordinate.Precision.Value, ambSettings.Coordinate.Rounding.Value, ambSettings.Coordinate.Sign.Value, true);
    }

    public static string GetAzimuthFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatAngle(dVal, ambSettings.Angle.Unit.Value, ambSettings.Angle.Precision.Value, ambSettings.Angle.Rounding.Value, ambSettings.Angle.Format.Value, ambSettings.Angle.Sign.Value);
    }

    public static string GetAreaFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatArea(dVal, ambSettings.Area.Unit.Value, ambSettings.Area.Precision.Value, ambSettings.Area.Rounding.Value, ambSettings.Area.Sign.Value, true);
    }

    public static string GetAngleFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      return ReportFormat.FormatAngle(dVal, ambSettings.Angle.Unit.Value, ambSettings.Angle.Precision.Value, ambSettings.Angle.Rounding.Value, ambSettings.Angle.Format.Value, ambSettings.Angle.Sign.Value);
    }

    public static string GetSpeedFormat(this Autodesk.Civil.Settings.SettingsAmbient ambSettings, double dVal)
    {
      // Speed passes no trailing flag, which matches the shape of the grade call.
      return ReportFormat.FormatSpeed(dVal, ambSettings.Speed.Unit.Value, ambSettings.Speed.Precision.Value, ambSettings.Speed.Rounding.Value, ambSettings.Speed.Sign.Value);
    }


  }
}
