/*
 * Checks ReportFormat's conversion of numbers to text against exact expected strings: rounding
 * modes and sign styles, angles in degree, grad and packed forms, grades and slopes, and
 * conversion from drawing units to a settings unit. The tests that read unit settings first open
 * an empty drawing so that an active civil document exists. The units test sets that document's
 * drawing units to feet before converting.
 */
using System;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Utilities;
using Xunit;

namespace Tests
{
    /// <summary>Part 003: how table values are turned into text.</summary>
    public class ReportFormatTests
    {
        [Fact]
        public void Rounding_AndSigns()
        {
            Drawing.Open();
            Assert.Equal("2.35", ReportFormat.RoundVal(2.3456, 2, RoundingType.RoundNormal));
            // RoundUp raises the magnitude, so 2.341 at two places becomes 2.35 where normal
            // rounding gives 2.34.
            Assert.Equal("2.35", ReportFormat.RoundVal(2.341, 2, RoundingType.RoundUp));
            // For a negative value RoundUp still moves away from zero, so -2.341 becomes -2.35.
            Assert.Equal("-2.35", ReportFormat.RoundVal(-2.341, 2, RoundingType.RoundUp));
            // Truncate drops the extra digits, so 2.349 keeps 2.34 where normal rounding gives
            // 2.35.
            Assert.Equal("2.34", ReportFormat.RoundVal(2.349, 2, RoundingType.Truncate));

            Assert.Equal("(1.50)", ReportFormat.FormatDistance(-1.5, LinearUnitType.Meter, 2, RoundingType.RoundNormal, SignType.SignNegativeParentheses, true));
            Assert.Equal("+1.50", ReportFormat.FormatDistance(1.5, LinearUnitType.Meter, 2, RoundingType.RoundNormal, SignType.SignAlwaysPlus, true));
            // SignNone drops the minus sign entirely, so -1.5 reads as 1.50.
            Assert.Equal("1.50", ReportFormat.FormatDistance(-1.5, LinearUnitType.Meter, 2, RoundingType.RoundNormal, SignType.SignNone, true));
            // -0.001 rounds to zero at two places and is shown without a sign, not as -0.00.
            Assert.Equal("0.00", ReportFormat.FormatDistance(-0.001, LinearUnitType.Meter, 2, RoundingType.RoundNormal, SignType.SignNegative, true));
        }

        [Fact]
        public void Angles_AndGrades()
        {
            double degrees = 12.3456 * Math.PI / 180;
            // 12.3456 degrees gives 0.3456 × 60 = 20.736 minutes, then 0.736 × 60 = 44.16 seconds,
            // which rounds to 44.
            Assert.Equal("12°20'44\"", ReportFormat.FormatAngle(degrees, AngleUnitType.Degree, 4, RoundingType.RoundNormal, AngleFormatType.DegreeMinuteSecond, SignType.SignNegative));
            Assert.Equal("12 20 44", ReportFormat.FormatAngle(degrees, AngleUnitType.Degree, 4, RoundingType.RoundNormal, AngleFormatType.DegreeMinuteSecondSpaced, SignType.SignNegative));
            // The packed form writes minutes and seconds as digit pairs after the point, so
            // 12°20'44" becomes 12.2044.
            Assert.Equal("12.2044", ReportFormat.FormatAngle(degrees, AngleUnitType.Degree, 4, RoundingType.RoundNormal, AngleFormatType.DecimalDegreeMinuteSecond, SignType.SignNegative));
            // 29.99999 degrees is 29°59'59.96". The seconds round up to 60 and must carry into the
            // minutes and degrees, which gives 30°00'00" rather than 29°59'60".
            Assert.Equal("30°00'00\"", ReportFormat.FormatAngle(29.99999 * Math.PI / 180, AngleUnitType.Degree, 4, RoundingType.RoundNormal, AngleFormatType.DegreeMinuteSecond, SignType.SignNegative));
            Assert.Equal("-12.35", ReportFormat.FormatAngle(-degrees, AngleUnitType.Degree, 2, RoundingType.RoundNormal, AngleFormatType.Decimal, SignType.SignNegative));
            // π/2 is 100 grads. With grad units the degree-minute-second format is not applied, so
            // the value is shown as a plain decimal.
            Assert.Equal("100.0000", ReportFormat.FormatAngle(Math.PI / 2, AngleUnitType.Grad, 4, RoundingType.RoundNormal, AngleFormatType.DegreeMinuteSecond, SignType.SignNegative));

            Assert.Equal("2.00%", ReportFormat.FormatGrade(0.02, GradeSlopeFormatType.Percent, 2, RoundingType.RoundNormal, SignType.SignNegative));
            Assert.Equal("20.00‰", ReportFormat.FormatGrade(0.02, GradeSlopeFormatType.PerMille, 2, RoundingType.RoundNormal, SignType.SignNegative));
            // Rise to run inverts the grade: 1 / 0.02 = 50, and the minus sign stays on the rise
            // side.
            Assert.Equal("-1:50.00", ReportFormat.FormatGrade(-0.02, GradeSlopeFormatType.RiseRun, 2, RoundingType.RoundNormal, SignType.SignNegative));
            Assert.Equal("50.00:1", ReportFormat.FormatGrade(0.02, GradeSlopeFormatType.RunRise, 2, RoundingType.RoundNormal, SignType.SignNegative));
            // A zero grade has no finite run-to-rise ratio, so it is shown as a plain 0.00.
            Assert.Equal("0.00", ReportFormat.FormatGrade(0, GradeSlopeFormatType.RunRise, 2, RoundingType.RoundNormal, SignType.SignNegative));
        }

        [Fact]
        public void DrawingUnits_AreConvertedToTheSettingsUnit()
        {
            Drawing.Open();
            CivilApplication.ActiveDocument.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits = DrawingUnitType.Feet;

            // With drawing units in feet and the conversion flag true, 10 feet becomes 10 × 0.3048
            // = 3.048 meters.
            Assert.Equal("3.048", ReportFormat.FormatDistance(10, LinearUnitType.Meter, 3, RoundingType.RoundNormal, SignType.SignNegative, true));
            Assert.Equal("10.000", ReportFormat.FormatDistance(10, LinearUnitType.Meter, 3, RoundingType.RoundNormal, SignType.SignNegative, false));
            // 43560 square feet is one acre; on the next line, 27 cubic feet is one cubic yard.
            Assert.Equal("1.00", ReportFormat.FormatArea(43560, AreaUnitType.Acre, 2, RoundingType.RoundNormal, SignType.SignNegative, true));
            Assert.Equal("1.00", ReportFormat.FormatVolume(27, VolumeUnitType.CubicYard, 2, RoundingType.RoundNormal, SignType.SignNegative, true));
            // Speed takes no conversion flag. Taken as 60 miles per hour, the value is 60 ×
            // 1.609344 = 96.56 km/h, which rounds to 97 at zero places.
            Assert.Equal("97", ReportFormat.FormatSpeed(60, SpeedUnitType.KilometersPerHour, 0, RoundingType.RoundNormal, SignType.SignNegative));
        }
    }
}
