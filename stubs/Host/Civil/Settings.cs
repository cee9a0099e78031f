// Stand-in for the CAD host: Autodesk.Civil and Autodesk.Civil.Settings (unit and format enums, the
// ambient settings groups with the values a new metric drawing has, drawing units, abbreviations).
using System;
using System.Collections.Generic;

namespace Autodesk.Civil
{
    public enum LinearUnitType { Meter, Foot, Millimeter, Centimeter, Kilometer, Inch, Mile }
    public enum AreaUnitType { SquareMeter, SquareFoot, Hectare, Acre, SquareKilometer, SquareMile }
    public enum VolumeUnitType { CubicMeter, CubicFoot, CubicYard }
    public enum AngleUnitType { Degree, Radian, Grad }
    public enum SpeedUnitType { KilometersPerHour, MilesPerHour }
    public enum RoundingType { RoundNormal, RoundUp, Truncate }
    public enum SignType { SignNegative, SignNegativeParentheses, SignAlwaysPlus, SignNone }
    public enum AngleFormatType { Decimal, DegreeMinuteSecond, DegreeMinuteSecondSpaced, DecimalDegreeMinuteSecond }
    public enum GradeSlopeFormatType { Percent, Decimal, RiseRun, RunRise, PerMille }

    public enum SuperelevationCrossSegmentType
    {
        LeftInLane, LeftInShoulder, LeftOutLane, LeftOutShoulder,
        RightInLane, RightInShoulder, RightOutLane, RightOutShoulder
    }
}

namespace Autodesk.Civil.Settings
{
    public enum DrawingUnitType { Meters, Feet }

    public class Property<T>
    {
        public Property(T value) { Value = value; }
        public T Value { get; set; }
    }

    public class SettingsNumberFormat
    {
        public SettingsNumberFormat(int precision) { Precision = new Property<int>(precision); }
        public Property<int> Precision { get; }
        public Property<RoundingType> Rounding { get; } = new Property<RoundingType>(RoundingType.RoundNormal);
        public Property<SignType> Sign { get; } = new Property<SignType>(SignType.SignNegative);
    }

    public class SettingsUnitFormat<TUnit> : SettingsNumberFormat
    {
        public SettingsUnitFormat(TUnit unit, int precision) : base(precision) { Unit = new Property<TUnit>(unit); }
        public Property<TUnit> Unit { get; }
    }

    public class SettingsAngleFormat : SettingsUnitFormat<AngleUnitType>
    {
        public SettingsAngleFormat(AngleFormatType format) : base(AngleUnitType.Degree, 4) { Format = new Property<AngleFormatType>(format); }
        public Property<AngleFormatType> Format { get; }
    }

    public class SettingsGradeSlopeFormat : SettingsNumberFormat
    {
        public SettingsGradeSlopeFormat() : base(2) { }
        public Property<GradeSlopeFormatType> Format { get; } = new Property<GradeSlopeFormatType>(GradeSlopeFormatType.Percent);
    }

    /// <summary>The ambient settings groups every object type's settings carry.</summary>
    public class SettingsAmbient
    {
        public SettingsUnitFormat<LinearUnitType> Distance { get; } = new SettingsUnitFormat<LinearUnitType>(LinearUnitType.Meter, 3);
        public SettingsUnitFormat<LinearUnitType> Dimension { get; } = new SettingsUnitFormat<LinearUnitType>(LinearUnitType.Meter, 3);
        public SettingsUnitFormat<LinearUnitType> Coordinate { get; } = new SettingsUnitFormat<LinearUnitType>(LinearUnitType.Meter, 3);
        public SettingsUnitFormat<LinearUnitType> Elevation { get; } = new SettingsUnitFormat<LinearUnitType>(LinearUnitType.Meter, 3);
        public SettingsUnitFormat<AreaUnitType> Area { get; } = new SettingsUnitFormat<AreaUnitType>(AreaUnitType.SquareMeter, 2);
        public SettingsUnitFormat<VolumeUnitType> Volume { get; } = new SettingsUnitFormat<VolumeUnitType>(VolumeUnitType.CubicMeter, 2);
        public SettingsUnitFormat<SpeedUnitType> Speed { get; } = new SettingsUnitFormat<SpeedUnitType>(SpeedUnitType.KilometersPerHour, 0);
        public SettingsAngleFormat Angle { get; } = new SettingsAngleFormat(AngleFormatType.DegreeMinuteSecond);
        public SettingsAngleFormat Direction { get; } = new SettingsAngleFormat(AngleFormatType.DegreeMinuteSecond);
        public SettingsAngleFormat LatLong { get; } = new SettingsAngleFormat(AngleFormatType.DegreeMinuteSecond);
        public SettingsGradeSlopeFormat GradeSlope { get; } = new SettingsGradeSlopeFormat();
        public SettingsNumberFormat Unitless { get; } = new SettingsNumberFormat(3);
    }

    public class SettingsAlignment : SettingsAmbient { }

    public class SettingsPoint : SettingsAmbient { }

    public class SettingsAbbreviationGeneral
    {
        public string Left { get; set; } = "L";
        public string Right { get; set; } = "R";
    }

    public class SettingsAbbreviation
    {
        public SettingsAbbreviationGeneral GeneralText { get; } = new SettingsAbbreviationGeneral();
    }

    public class SettingsUnitZone
    {
        public DrawingUnitType DrawingUnits { get; set; } = DrawingUnitType.Meters;
    }

    public class SettingsDrawing
    {
        public SettingsAbbreviation AbbreviationsSettings { get; } = new SettingsAbbreviation();
        public SettingsUnitZone UnitZoneSettings { get; } = new SettingsUnitZone();
        public SettingsObjectLayers ObjectLayerSettings { get; } = new SettingsObjectLayers();
        public SettingsAmbient AmbientSettings { get; } = new SettingsAmbient();
    }

    /// <summary>A drawing's settings: the drawing-wide ones and one settings object per object type.</summary>
    public class SettingsRoot
    {
        private readonly Dictionary<Type, SettingsAmbient> _settings = new Dictionary<Type, SettingsAmbient>();

        public SettingsDrawing DrawingSettings { get; } = new SettingsDrawing();

        /// <summary>
        /// Each object type gets its own settings object with the fixed defaults, made on first
        /// request and then reused, and it is not linked to DrawingSettings.AmbientSettings. In
        /// Civil 3D, an object type's ambient settings follow the drawing-level ones unless they
        /// are overridden.
        /// </summary>
        public T GetSettings<T>() where T : SettingsAmbient, new()
        {
            if (!_settings.TryGetValue(typeof(T), out SettingsAmbient settings)) _settings[typeof(T)] = settings = new T();
            return (T)settings;
        }
    }
}
