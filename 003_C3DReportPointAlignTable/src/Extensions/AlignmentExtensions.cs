/*
 * Turns a named Civil 3D alignment property into report text, formatted with the active drawing's
 * alignment settings. GetAlignmentProperty first reads the property by reflection and returns
 * early for strings, booleans and 3D points. Otherwise it switches on the property name, and some
 * cases compute a value at the station where the given COGO point projects onto the alignment,
 * using GetStationFromPoint. The raw or computed value comes back through objVal alongside the
 * text. GetStationFromPoint turns a failed projection into NaN station and offset, and every
 * station-based case checks for NaN before formatting.
 */
using System;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Points;
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Extensions
{
    public static class AlignmentExtensions
    {
        /// <summary>
        /// Returns display text for objProperty and sets objVal to the value behind it. objVal
        /// starts null and holds the reflected property value unless a station-based case replaces
        /// it with the computed number or object. An exception escaping the switch yields "????",
        /// but a failed station lookup inside a station-based case yields an empty string.
        /// </summary>
        public static string GetAlignmentProperty(this Alignment align, ObjectProperty objProperty, CogoPoint cogoPt, out object objVal)
        {
            objVal = null;
            try
            {
                CivilDocument civDoc = CivilApplication.ActiveDocument;
                // Settings come from the active document, so units and precision follow that
                // drawing's alignment settings.
                SettingsAlignment settingsAlign = civDoc.Settings.GetSettings<SettingsAlignment>();

                // Looks up a public instance property on the alignment's runtime type by exact
                // name; if none matches, objVal stays null and control falls through to the name
                // switch.
                PropertyInfo fieldVal = align.GetType().GetProperty(objProperty.PropertyName);
                if (fieldVal != null)
                {
                    objVal = fieldVal.GetValue(align);
                }

                // dblVal is set only when the reflected value is a double, so the numeric format
                // cases format 0 for any other value type.
                string ret = "";
                double dblVal = 0;
                if (objVal is string)
                {
                    ret = objVal.ToString();
                    return ret;
                }
                if (objVal is bool)
                {
                    if ((bool)objVal)
                        return "TRUE";
                    return "FALSE";
                }
                // Each coordinate is formatted separately with the coordinate format and joined as
                // X,Y,Z with no spaces.
                if (objVal is Point3d)
                {
                    Point3d pt = (Point3d)objVal;
                    string ptStr = settingsAlign.GetCoordinateFormat(pt.X) + "," + settingsAlign.GetCoordinateFormat(pt.Y) + "," + settingsAlign.GetCoordinateFormat(pt.Z);
                    return ptStr;
                }
                if (objVal is double)
                    dblVal = (double)objVal;

                switch (objProperty.PropertyName)
                {
                    // Enum-valued properties show their member name. If no property was found,
                    // objVal is null, ToString throws, and the outer catch returns "????".
                    case "AlignmentType":
                    case "CreationMode":
                        ret = objVal.ToString();
                        break;
                    // Replaces the collection read by reflection with the single design speed in
                    // effect at the point's station, shown with the speed format.
                    case "DesignSpeeds":
                        try
                        {
                            double stationVal;
                            double offsetVal;
                            // A NaN station from a failed projection leaves ret empty and objVal
                            // holding the reflected collection.
                            align.GetStationFromPoint(cogoPt.Location, out stationVal, out offsetVal);
                            if (!double.IsNaN(stationVal))
                            {
                                DesignSpeed ds = align.DesignSpeeds.GetDesignSpeed(stationVal);
                                ret = settingsAlign.GetSpeedFormat(ds.Value);
                                objVal = ds;
                            }
                        }
                        catch (Exception)
                        {
							ret = "";
                        }
                        break;
                    // Each NotUsed case formats dblVal with the named numeric format and is
                    // reached only when the requested property name is exactly that string.
                    case "NotUsed1":
                        ret = settingsAlign.GetAngleFormat(dblVal);
                        break;
                    case "NotUsed2":
                        ret = settingsAlign.GetAreaFormat(dblVal);
                        break;
                    case "NotUsed3":
                        ret = settingsAlign.GetAzimuthFormat(dblVal);
                        break;
                    case "NotUsed4":
                        ret = settingsAlign.GetCoordinateFormat(dblVal);
                        break;
                    case "NotUsed5":
                        ret = settingsAlign.GetDimensionFormat(dblVal);
                        break;
                    case "NotUsed6":
                        ret = settingsAlign.GetDirectionFormat(dblVal);
                        break;
                    // Length is read by reflection as a double and shown as a distance.
                    case "Length":
                        ret = settingsAlign.GetDistanceFormat(dblVal);
                        break;
                    // Radius at the point's station, shown as a distance, with the double returned
                    // in objVal.
                    case "InstantaneousRadius":
                        try
                        {
                            double stationVal;
                            double offsetVal;
                            align.GetStationFromPoint(cogoPt.Location, out stationVal, out offsetVal);
                            if (!double.IsNaN(stationVal))
                            {
                                double val = align.GetInstantaneousRadius(stationVal);
                                ret = settingsAlign.GetDistanceFormat(val);
                                objVal = val;
                            }
                        }
                        catch (Exception)
                        {
							ret = "";
                        }
                        break;
                    // Display text goes through GetStationStringWithEquations, so the alignment's
                    // station equations shape the text while objVal keeps the raw station number.
                    case "Station":
                        try
                        {
                            double stationVal;
                            double offsetVal;
                            align.GetStationFromPoint(cogoPt.Location, out stationVal, out offsetVal);
                            if (!double.IsNaN(stationVal))
                            {
                                ret = align.GetStationStringWithEquations(stationVal);
                                objVal = stationVal;
                            }
                        }
                        catch (Exception)
                        {
							ret = "";
                        }
                        break;
                    case "Offset":
                        try
                        {
                            double stationVal;
                            double offsetVal;
                            align.GetStationFromPoint(cogoPt.Location, out stationVal, out offsetVal);
                            if (!double.IsNaN(stationVal))
                            {
                                ret = settingsAlign.GetDistanceFormat(offsetVal);
                                //Add abbreviation
                                SettingsAbbreviation settingsAbbrev = civDoc.Settings.DrawingSettings.AbbreviationsSettings;
                                // The side is chosen by sign. An offset of -3.5 gets the drawing's
                                // Left abbreviation after the formatted distance, and 0 or 3.5
                                // gets the Right abbreviation.
                                if (offsetVal < 0)
                                    ret += settingsAbbrev.GeneralText.Left;
                                else
                                    ret += settingsAbbrev.GeneralText.Right;
                                objVal = offsetVal;

                            }
                        }
                        catch (Exception)
                        {
							ret = "";
                        }
                        break;
                    case "NotUsed7":
                        ret = settingsAlign.GetUnitlessFormat(dblVal);
                        break;
                    case "NotUsed8":
                        ret = settingsAlign.GetElevationFormat(dblVal);
                        break;
                    case "NotUsed9":
                        ret = settingsAlign.GetGradeSlopeFormat(dblVal);
                        break;
                    case "NotUsed10":
                        ret = settingsAlign.GetLatLongFormat(dblVal);
                        break;
                    // The segment is chosen by display name, not property name, so several report
                    // columns can share this one property. A display name that matches none of the
                    // eight cases leaves val at 0, which is still stored in objVal and shown with
                    // the percent format.
                    case "CrossSlopeAtStation":
                        try
                        {
                            double stationVal;
                            double offsetVal;
                            align.GetStationFromPoint(cogoPt.Location, out stationVal, out offsetVal);
                            if (!double.IsNaN(stationVal))
                            {
                                double val = 0;
                                switch (objProperty.DisplayPropertyName)
                                {
                                    case "Left In Lane Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.LeftInLane, false);
                                        break;
                                    case "Left In Shoulder Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.LeftInShoulder, false);
                                        break;
                                    case "Left Out Lane Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.LeftOutLane, false);
                                        break;
                                    case "Left Out Shoulder Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.LeftOutShoulder, false);
                                        break;
                                    case "Right In Lane Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.RightInLane, false);
                                        break;
                                    case "Right In Shoulder Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.RightInShoulder, false);
                                        break;
                                    case "Right Out Lane Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.RightOutLane, false);
                                        break;
                                    case "Right Out Shoulder Cross Slope":
                                        val = align.GetCrossSlopeAtStation(stationVal, SuperelevationCrossSegmentType.RightOutShoulder, false);
                                        break;
                                }
                                objVal = val;
                                ret = settingsAlign.GetPercentFormat(val);
                            }
                        }
                        catch (Exception)
                        {
                            ret = "";
                        }
                        break;
                    case "NotUsed11":
                        ret = settingsAlign.GetRotationFormat(dblVal);
                        break;
                    // These stations are already doubles on the alignment, so they go straight to
                    // station-equation formatting with no point projection.
                    case "EndingStation":
                    case "ReferencePointStation":
                    case "StartingStation":
                        ret = align.GetStationStringWithEquations(dblVal);
                        break;
                    case "NotUsed12":
                        ret = settingsAlign.GetVolumeFormat(dblVal);
                        break;
                    default:
                        ret = "TestAlign";
                        break;
                }
                return ret;
            }
            catch (Exception ex)
            {
                // Reflection wraps an exception thrown inside a property getter with this standard
                // message. Those exceptions are not logged, every other failure is logged, and
                // both end in "????".
                if (ex.Message != "Exception has been thrown by the target of an invocation.")
                    C3DRUtilities.WriteErrorMessage("GetPointProperty", ex.Message);
            }
            return "????";
        }

        /// <summary>
        /// Projects a point onto the alignment with StationOffset, using only X and Y, so the
        /// point's elevation has no effect. If StationOffset throws, both outputs become NaN
        /// instead of the exception spreading, and every caller in this class tests the station
        /// with double.IsNaN.
        /// </summary>
        public static void GetStationFromPoint(this Alignment align, Point3d pt, out double sta, out double offset)
        {
            try
            {
                // StationOffset takes ref parameters, so locals start at 0 and are copied to the
                // out parameters only on success.
                double station = 0.0;
                double offset1 = 0.0;
                align.StationOffset(pt.X, pt.Y, ref station, ref offset1);
                sta = station;
                offset = offset1;
            }
            catch (Exception)
            {
                sta = double.NaN;
                offset = double.NaN;
            }
        }
    }
}
