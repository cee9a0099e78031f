using System;
using System.Globalization;
using System.Linq;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;

namespace C3DReportPointAlignTable.Utilities
{
    /// <summary>
    /// Turns values into report text by a settings group: the unit, precision, rounding and sign,
    /// and for angles and grades the format. Lengths, areas and volumes given in drawing units are
    /// converted to the group's unit; angles are given in radians and grades as rise over run.
    /// </summary>
    public static class ReportFormat
    {
        #region Public Functions

        public static string FormatDistance(double dVal, LinearUnitType unit, int precision, RoundingType rounding, SignType sign, bool isInDrawingUnits)
        {
            if (isInDrawingUnits)
            {
                dVal = dVal * DrawingUnitInMeters() / LinearUnitInMeters(unit);
            }
            return ApplySign(dVal, precision, rounding, sign);
        }

        public static string FormatArea(double dVal, AreaUnitType unit, int precision, RoundingType rounding, SignType sign, bool isInDrawingUnits)
        {
            if (isInDrawingUnits)
            {
                dVal = dVal * Math.Pow(DrawingUnitInMeters(), 2) / AreaUnitInSquareMeters(unit);
            }
            return ApplySign(dVal, precision, rounding, sign);
        }

        public static string FormatVolume(double dVal, VolumeUnitType unit, int precision, RoundingType rounding, SignType sign, bool isInDrawingUnits)
        {
            if (isInDrawingUnits)
            {
                dVal = dVal * Math.Pow(DrawingUnitInMeters(), 3) / VolumeUnitInCubicMeters(unit);
            }
            return ApplySign(dVal, precision, rounding, sign);
        }

        /// <summary>
        /// Design speeds are held in km/h in a metric drawing and in mph in a drawing in feet, and
        /// are converted when the unit is the other one.
        /// </summary>
        public static string FormatSpeed(double dVal, SpeedUnitType unit, int precision, RoundingType rounding, SignType sign)
        {
            bool isMetric = DrawingUnitInMeters() == 1.0;
            if (isMetric && unit == SpeedUnitType.MilesPerHour)
            {
                dVal /= MileInKilometers;
            }
            else if (!isMetric && unit == SpeedUnitType.KilometersPerHour)
            {
                dVal *= MileInKilometers;
            }
            return ApplySign(dVal, precision, rounding, sign);
        }

        /// <summary>
        /// For degrees in the degree-minute-second formats the precision counts the digits after
        /// the degrees, so 4 gives whole seconds: 12°20'44", "12 20 44" or 12.2044.
        /// </summary>
        public static string FormatAngle(double dVal, AngleUnitType unit, int precision, RoundingType rounding, AngleFormatType format, SignType sign)
        {
            double angle = unit == AngleUnitType.Radian ? dVal : dVal * (unit == AngleUnitType.Grad ? 200.0 : 180.0) / Math.PI;
            if (unit != AngleUnitType.Degree || format == AngleFormatType.Decimal)
            {
                return ApplySign(angle, precision, rounding, sign);
            }

            int secondDigits = Math.Max(0, precision - 4);
            double seconds = Round(Math.Abs(angle) * 3600.0, secondDigits, rounding);
            double degrees = Math.Floor(seconds / 3600.0);
            double minutes = Math.Floor((seconds - degrees * 3600.0) / 60.0);
            seconds -= degrees * 3600.0 + minutes * 60.0;
            string secText = seconds.ToString((secondDigits > 0 ? "00." + new string('0', secondDigits) : "00"), CultureInfo.InvariantCulture);

            string text;
            switch (format)
            {
                case AngleFormatType.DegreeMinuteSecondSpaced:
                    text = degrees + " " + minutes.ToString("00") + " " + secText;
                    break;
                case AngleFormatType.DecimalDegreeMinuteSecond:
                    text = degrees + "." + minutes.ToString("00") + secText.Replace(".", "");
                    break;
                default:
                    text = degrees + "°" + minutes.ToString("00") + "'" + secText + "\"";
                    break;
            }
            return Signed(angle, text, sign);
        }

        /// <summary>
        /// A grade of 0.02 reads 2.00% (Percent), 0.02 (Decimal), 20.00‰ (PerMille), 1:50.00
        /// (RiseRun) or 50.00:1 (RunRise); a flat grade has no ratio and reads 0.
        /// </summary>
        public static string FormatGrade(double dVal, GradeSlopeFormatType format, int precision, RoundingType rounding, SignType sign)
        {
            switch (format)
            {
                case GradeSlopeFormatType.Percent:
                    return ApplySign(dVal * 100.0, precision, rounding, sign) + "%";
                case GradeSlopeFormatType.PerMille:
                    return ApplySign(dVal * 1000.0, precision, rounding, sign) + "‰";
                case GradeSlopeFormatType.RiseRun:
                case GradeSlopeFormatType.RunRise:
                    if (dVal == 0)
                    {
                        return RoundVal(0, precision, rounding);
                    }
                    string run = RoundVal(1.0 / Math.Abs(dVal), precision, rounding);
                    return Signed(dVal, format == GradeSlopeFormatType.RiseRun ? "1:" + run : run + ":1", sign);
                default:
                    return ApplySign(dVal, precision, rounding, sign);
            }
        }

        /// <summary>
        /// The value with precision decimals, e.g. 2.345 gives 2.35 (RoundNormal, halves away from
        /// zero), 2.35 (RoundUp, away from zero) or 2.34 (Truncate) at precision 2.
        /// </summary>
        public static string RoundVal(double dVal, int precision, RoundingType rounding)
        {
            return Round(dVal, precision, rounding).ToString("F" + precision, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private Functions

        private const double MileInKilometers = 1.609344;

        private static double Round(double dVal, int precision, RoundingType rounding)
        {
            double factor = Math.Pow(10, precision);
            switch (rounding)
            {
                case RoundingType.RoundUp:
                    return Math.Sign(dVal) * Math.Ceiling(Math.Round(Math.Abs(dVal) * factor, 9)) / factor;
                case RoundingType.Truncate:
                    return Math.Truncate(Math.Round(dVal * factor, 9)) / factor;
                default:
                    return Math.Round(dVal, precision, MidpointRounding.AwayFromZero);
            }
        }

        private static string ApplySign(double dVal, int precision, RoundingType rounding, SignType sign)
        {
            return Signed(dVal, RoundVal(Math.Abs(dVal), precision, rounding), sign);
        }

        /// <summary>
        /// Negative values read -x, (x), -x or x for SignNegative, SignNegativeParentheses,
        /// SignAlwaysPlus and SignNone; only SignAlwaysPlus marks positive ones (+x). A value that
        /// rounds to zero counts as positive.
        /// </summary>
        private static string Signed(double dVal, string absText, SignType sign)
        {
            bool isNegative = dVal < 0 && absText.Any(c => c >= '1' && c <= '9');
            switch (sign)
            {
                case SignType.SignNone:
                    return absText;
                case SignType.SignNegativeParentheses:
                    return isNegative ? "(" + absText + ")" : absText;
                case SignType.SignAlwaysPlus:
                    return (isNegative ? "-" : "+") + absText;
                default:
                    return isNegative ? "-" + absText : absText;
            }
        }

        private static double DrawingUnitInMeters()
        {
            CivilDocument civDoc = CivilApplication.ActiveDocument;
            return civDoc != null && civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Feet ? 0.3048 : 1.0;
        }

        private static double LinearUnitInMeters(LinearUnitType unit)
        {
            switch (unit)
            {
                case LinearUnitType.Foot: return 0.3048;
                case LinearUnitType.Millimeter: return 0.001;
                case LinearUnitType.Centimeter: return 0.01;
                case LinearUnitType.Kilometer: return 1000.0;
                case LinearUnitType.Inch: return 0.0254;
                case LinearUnitType.Mile: return 1609.344;
                default: return 1.0;
            }
        }

        private static double AreaUnitInSquareMeters(AreaUnitType unit)
        {
            switch (unit)
            {
                case AreaUnitType.SquareFoot: return 0.09290304;
                case AreaUnitType.Hectare: return 10000.0;
                case AreaUnitType.Acre: return 4046.8564224;
                case AreaUnitType.SquareKilometer: return 1000000.0;
                case AreaUnitType.SquareMile: return 2589988.110336;
                default: return 1.0;
            }
        }

        private static double VolumeUnitInCubicMeters(VolumeUnitType unit)
        {
            switch (unit)
            {
                case VolumeUnitType.CubicFoot: return 0.028316846592;
                case VolumeUnitType.CubicYard: return 0.764554857984;
                default: return 1.0;
            }
        }

        #endregion
    }
}
