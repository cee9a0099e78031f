/*
 * Reads a COGO point's user-defined property or property set value and returns it as display text,
 * with the raw value through objVal. GetPointUDPProperty finds the user-defined property by name
 * through GetUDPObject, then branches on its concrete type. Double values are formatted according
 * to their declared data type using the active drawing's point settings. A missing property, an
 * unhandled type and any exception all give an empty string and an empty-string objVal.
 * GetPointPropertySet hands the point and the point settings to PropertySetHelper.
 */
using System;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Points;
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Extensions
{
    /// <summary>
    /// Extensions class for Cogo Point service.
    /// </summary>
    public static class CogoPointExtensions
    {
        public static string GetPointUDPProperty(this CogoPoint pt, ObjectProperty objProperty, out object objVal)
        {
            try
            {
                SettingsPoint settingsPt = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsPoint>();
                UDP udp = pt.GetUDPObject(objProperty.PropertyName);
                // No user-defined property has that exact name, so both outputs are empty strings,
                // the same result as a failure.
                if (udp == null)
                {
                    objVal = "";
                    return "";
                }
                else if (udp is UDPString)
                {
                    objVal = pt.GetUDPValue(udp as UDPString);
                    return pt.GetUDPValue(udp as UDPString);
                }
                else if (udp is UDPBoolean)
                {
                    // Booleans use the .NET text True or False, unlike the uppercase TRUE or FALSE
                    // produced for alignment booleans.
                    objVal = pt.GetUDPValue(udp as UDPBoolean);
                    return pt.GetUDPValue(udp as UDPBoolean).ToString();
                }
                else if (udp is UDPDouble)
                {
                    UDPDouble udpDbl = udp as UDPDouble;
                    double val = pt.GetUDPValue(udpDbl);
                    objVal = val;
                    string retVal = "";
                    // The declared data type picks the formatter. A data type not listed here
                    // leaves the text empty while objVal still holds the number.
                    switch (udpDbl.DataType)
                    {
                        case AttributeTypeInfoDoubleDataType.Angle:
                            retVal = settingsPt.GetAngleFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Area:
                            retVal = settingsPt.GetAreaFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Azimuth:
                            retVal = settingsPt.GetAzimuthFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Coordinate:
                            retVal = settingsPt.GetCoordinateFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Dimension:
                            retVal = settingsPt.GetDimensionFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Direction:
                            retVal = settingsPt.GetDirectionFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Distance:
                            retVal = settingsPt.GetDistanceFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.None:
                            retVal = settingsPt.GetUnitlessFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Elevation:
                            retVal = settingsPt.GetElevationFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.GradeSlope:
                            retVal = settingsPt.GetGradeSlopeFormat(val);
                            break;
                        // Latitude and longitude share the lat-long formatter.
                        case AttributeTypeInfoDoubleDataType.Lat:
                            retVal = settingsPt.GetLatLongFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Long:
                            retVal = settingsPt.GetLatLongFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Percent:
                            retVal = settingsPt.GetPercentFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Rotation:
                            retVal = settingsPt.GetRotationFormat(val);
                            break;
                        // StationAny values are formatted as plain distances, not as station
                        // strings.
                        case AttributeTypeInfoDoubleDataType.StationAny:
                            retVal = settingsPt.GetDistanceFormat(val);
                            break;
                        case AttributeTypeInfoDoubleDataType.Volume:
                            retVal = settingsPt.GetVolumeFormat(val);
                            break;
                    }
                    return retVal;
                }
                else if (udp is UDPEnumeration)
                {
                    objVal = pt.GetUDPValue(udp as UDPEnumeration);
                    return pt.GetUDPValue(udp as UDPEnumeration);
                }
                else if (udp is UDPInteger)
                {
                    // Integers go into objVal as boxed int values and into the text through their
                    // default ToString.
                    objVal = pt.GetUDPValue(udp as UDPInteger);
                    return pt.GetUDPValue(udp as UDPInteger).ToString();
                }
            }
            catch(Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("GetPointUDPProperty", ex.Message);
            }
            // Reached after a logged exception or when the property is of a type no branch
            // handles. objVal is set here because an out parameter must be assigned on every path.
            objVal = "";
            return "";
        }

        /// <summary>
        /// Function to return the value of a point's property set property.
        /// </summary>
        /// <param name="pt">Civil 3d cogo point</param>
        /// <param name="objProperty">ObjectProperty for the value to get.</param>
        /// <param name="objVal">Object reference for the point property being evaluated.</param>
        /// <returns></returns>
        public static string GetPointPropertySet(this CogoPoint pt, ObjectProperty objProperty, out object objVal)
        {
            // Point formatting settings come from the active document and are passed to
            // PropertySetHelper with the property description.
            SettingsPoint settingsPt = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsPoint>();
            CogoPoint cogoPt = pt as CogoPoint;

            objVal = null;
            return PropertySetHelper.GetPropertySetProperty(cogoPt, objProperty, settingsPt, out objVal);

        }

        /// <summary>
        /// Scans the active document's point user-defined properties in order, skipping null
        /// entries and comparing names exactly and case-sensitively. The first match is returned,
        /// or null if nothing matches.
        /// </summary>
        private static UDP GetUDPObject(this CogoPoint pt, string udpName)
        {
            UDPCollection PointUDPs = CivilApplication.ActiveDocument.PointUDPs;

            foreach (UDP udp in PointUDPs)
            {
                if(udp !=null && udp.Name == udpName)
                {
                    return udp;
                }

            }

            return null;
        }
    }
}
