/*
 * Finds one named property inside a named property set attached to a drawing object and returns
 * its value as display text, with the raw value in the out parameter. It walks each attached
 * property set, opens its definition, skips sets whose name differs from the requested set name,
 * and then searches the definition for the requested property name. Real values are formatted
 * through the unit-specific methods of the supplied point settings. ObjectId.GetObject only works
 * inside an active transaction, so the caller must have one started.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.Aec;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Points;
using System;
using System.Collections.Generic;
using C3DReportPointAlignTable.Extensions;
using DataType = Autodesk.Aec.PropertyData.DataType;

namespace C3DReportPointAlignTable.Utilities
{
    // Summary:
    //              This class includes static methods that are used to get property set data.
    internal class PropertySetHelper
    {
        public static string GetPropertySetProperty(DBObject dbObj, ObjectProperty objProp, SettingsPoint ptSettings, out object propVal)
        {
            // The out value starts as an empty string, so a caller gets "" rather than null when
            // nothing matches.
            propVal = "";
            // are there any attached property sets.
            ObjectIdCollection psIdCol = PropertyDataServices.GetPropertySets(dbObj);

            // iterate each attached property set.
            foreach (ObjectId attPsId in psIdCol)
            {
                PropertySet attPs = (PropertySet)(attPsId.GetObject(OpenMode.ForRead) as PropertySet);

                // get the property set definition.
                ObjectId psDefId = attPs.PropertySetDefinition;
                PropertySetDefinition psDef = (psDefId.GetObject(OpenMode.ForRead) as PropertySetDefinition);

                // is this attached property set the one this user defined property is in??.
                if (psDef.Name != objProp.UDPClassificationNameOrPropertySetName)
                    continue;

                // there can be more that one property, iterate them all
                foreach (PropertyDefinition propDef in psDef.Definitions)
                {
                    // The try covers one property definition at a time, so a read or format
                    // failure moves on to the next definition instead of ending the search.
                    try
                    {
                        // is this the property we want
                        if (propDef.Name == objProp.PropertyName)
                        {
                            // Values are fetched from the attached set by the id that matches the
                            // definition's name.
                            int propId = attPs.PropertyNameToId(propDef.Name);
                            propVal = attPs.GetAt(propId);

                            #region Get the Data Type
                            string retOut = "";
                            // A null value returns empty text, while the out parameter still holds
                            // null.
                            if (propVal == null)
                            {
                                retOut = "";
                                return retOut;
                            }
                            // Data types without a case here leave the text empty.
                            switch (propDef.DataType)
                            {
                                case (DataType.AlphaIncrement):
                                    retOut = propVal.ToString();
                                    break;

                                case (DataType.AutoIncrement):
                                    retOut = propVal.ToString();
                                    break;

                                case (DataType.Graphic):
                                    // Graphic properties show this fixed word rather than their
                                    // value.
                                    retOut = "Graphic";
                                    break;

                                case (DataType.Integer):
                                    retOut = propVal.ToString();
                                    break;

                                case (DataType.List):
                                    retOut = propVal.ToString();
                                    break;

                                case (DataType.Real):
                                    UnitsValue propUnitValue = propDef.UnitType;
                                    // This unboxing cast throws if the stored value is boxed as
                                    // another type such as int; the catch below then skips the
                                    // property.
                                    double dblPropValue = (double)propVal;
                                    // The unit type picks the formatter, so a Real with Area units
                                    // goes through GetAreaFormat and one with Distance units
                                    // through GetDistanceFormat.
                                    switch (propUnitValue.Type)
                                    {
                                        // Angle
                                        case (BuiltInType.Angular):
                                            retOut = ptSettings.GetAngleFormat(dblPropValue);
                                            break;
                                        // Area
                                        case (BuiltInType.Area):
                                            retOut = ptSettings.GetAreaFormat(dblPropValue);
                                            break;
                                        // Distance
                                        case (BuiltInType.Distance):
                                            retOut = ptSettings.GetDistanceFormat(dblPropValue);
                                            break;
                                        // Slope
                                        case (BuiltInType.Slope):
                                            retOut = ptSettings.GetGradeSlopeFormat(dblPropValue);
                                            break;
                                        // Volume
                                        case (BuiltInType.Volume):
                                            retOut = ptSettings.GetVolumeFormat(dblPropValue);
                                            break;

                                        default:
                                            // Unitless and all other unit types.
                                            retOut = ptSettings.GetUnitlessFormat(dblPropValue);
                                            break;
                                    }
                                    break;
                                case (DataType.Text):
                                    retOut = propVal.ToString();
                                    break;
                                case (DataType.TrueFalse):
                                    retOut = propVal.ToString();
                                    break;
                            }
                            #endregion
                            // Only the first matching property is returned; later sets with the
                            // same name are not examined.
                            return retOut;
                        }
                    }
                    catch (Exception)
                    {
                        // Property values that cannot be read or formatted are skipped.
                    }
                        
                }

            }

        // This is reached when no set or property matches, or when a match failed; after a
        // failure, propVal may still hold the raw value read before it.
        return "";
        }
    }
}
