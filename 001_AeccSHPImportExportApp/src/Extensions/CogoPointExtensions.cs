/*
 * Builds SHPPoint records from Civil 3D COGO points and plain AutoCAD DB points, and reads and
 * writes point values for queries. The GetSSHPFileInfo overloads combine a point's coordinates and
 * identity with the caller's import metadata. The GetSHPPointData overloads instead collect the
 * point's grouped attributes and hand them, with the new record, to FillSHPFileInfo. A DBPoint has
 * no description, name, number or style, so those fields get empty strings or zero.
 * GetPointProperty, GetPointUDPProperty and GetPointPropertySet each fetch one value by query
 * property, user-defined property or property set, and SetUDPValueExt writes a UDP value found
 * through GetUDPObject. Style and group names are read through ObjectId.GetObject, so these calls
 * belong inside an open transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using AcadUtilities.Extensions;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AeccSHPImportExportApp.Extensions
{
    public static class CogoPointExtensions
    {
        /// <summary>
        /// The coordinates go through Formatter.FormatCoordinate, and the rest is copied from the
        /// point or from the arguments. The path is split with System.IO.Path: for "dir\pts.shp",
        /// SHPFileName is "pts.shp", SHPFilePath is "dir", and SHPPathAndFile keeps the full
        /// string.
        /// </summary>
        public static SHPPoint GetSSHPFileInfo(this CogoPoint pt, DateTime importDate, string importEventName, DateTime shpFileDate, string shpPathAndFileName, SHPPoints shpPoints)
        {
            SHPPoint shpPoint = new SHPPoint(shpPoints);

            shpPoint.Easting = Formatter.FormatCoordinate(pt.Easting);
            shpPoint.FullDescription = pt.FullDescription;
            shpPoint.ImportDate = importDate;
            shpPoint.ImportEventName = importEventName;
            shpPoint.LayerName = pt.Layer;
            shpPoint.Name = pt.PointName;
            shpPoint.Northing = Formatter.FormatCoordinate (pt.Northing);
            shpPoint.ObjId = pt.ObjectId;
            shpPoint.PointNumber = pt.PointNumber;
            shpPoint.RawDescription = pt.RawDescription;
            shpPoint.SHPFileDate = shpFileDate;
            shpPoint.SHPFileName = Path.GetFileName (shpPathAndFileName);
            shpPoint.SHPFilePath = Path.GetDirectoryName(shpPathAndFileName);
            shpPoint.SHPPathAndFile = shpPathAndFileName;
            shpPoint.StyleName = pt.GetStyleName ();

            return shpPoint;
        }

        /// <summary>
        /// Same record as the CogoPoint overload. Easting and Northing come from Position.X and
        /// Position.Y, and the COGO-only fields are set to "" or 0 so the record has no unset
        /// strings.
        /// </summary>
        public static SHPPoint GetSSHPFileInfo(this DBPoint pt, DateTime importDate, string importEventName, DateTime shpFileDate, string shpPathAndFileName, SHPPoints shpPoints)
        {
            SHPPoint shpPoint = new SHPPoint(shpPoints);

            shpPoint.Easting = Formatter.FormatCoordinate(pt.Position.X);
            shpPoint.FullDescription = "";
            shpPoint.ImportDate = importDate;
            shpPoint.ImportEventName = importEventName;
            shpPoint.LayerName = pt.Layer;
            shpPoint.Name = "";
            shpPoint.Northing = Formatter.FormatCoordinate(pt.Position.Y);
            shpPoint.ObjId = pt.ObjectId;
            shpPoint.PointNumber = 0;
            shpPoint.RawDescription = "";
            shpPoint.SHPFileDate = shpFileDate;
            shpPoint.SHPFileName = Path.GetFileName(shpPathAndFileName);
            shpPoint.SHPFilePath = Path.GetDirectoryName(shpPathAndFileName);
            shpPoint.SHPPathAndFile = shpPathAndFileName;
            shpPoint.StyleName = "";

            return shpPoint;
        }
        /// <summary>
        /// Reads only the point's own StyleId. Unlike the "StyleId" case in GetPointProperty, it
        /// does not fall back to the primary point group's style.
        /// </summary>
        public static string GetStyleName(this CogoPoint pt)
        {
            return (pt.StyleId.GetObject(OpenMode.ForRead) as StyleBase).Name;
        }

        /// <summary>
        /// Special property names that hold ObjectIds are resolved to the name of the referenced
        /// object. Any other name is read by reflection. A null point or an unknown property name
        /// returns null.
        /// </summary>
        public static object GetPointProperty(this CogoPoint pt, QueryObjectProperty objProperty)
        {
            object propValue = null;

            if (pt == null) return null;

            try
            {
                if (objProperty.PropertyName == "StyleId")
                {
                    if (!pt.StyleId.IsNull)
                    {
                        propValue = (pt.StyleId.GetObject(OpenMode.ForRead) as StyleBase).Name;
                    }
                    else
                    {
                        PointGroup pntGroup = pt.PrimaryPointGroupId.GetObject(OpenMode.ForRead) as PointGroup;
                        if (!pntGroup.PointStyleId.IsNull)
                        {
                            propValue = (pntGroup.PointStyleId.GetObject(OpenMode.ForRead) as StyleBase).Name;
                        }
                        else
                        {
                            propValue = "";
                        }
                    }
                }
                else if (objProperty.PropertyName == "StyleIdOverride")
                {
                    if (!pt.StyleIdOverride.IsNull)
                    {
                        propValue = (pt.StyleIdOverride.GetObject(OpenMode.ForRead) as StyleBase).Name;
                    }
                    else
                    {
                        propValue = "";
                    }
                }
                else if (objProperty.PropertyName == "LabelStyleId")
                {
                    if (!pt.LabelStyleId.IsNull)
                    {
                        propValue = (pt.LabelStyleId.GetObject(OpenMode.ForRead) as LabelStyle).Name;
                    }
                    else
                    {
                        PointGroup pntGroup = pt.PrimaryPointGroupId.GetObject(OpenMode.ForRead) as PointGroup;
                        if (!pntGroup.PointLabelStyleId.IsNull)
                        {
                            propValue = (pntGroup.PointLabelStyleId.GetObject(OpenMode.ForRead) as LabelStyle).Name;
                        }
                        else
                        {
                            propValue = "";
                        }
                    }
                }
                else if (objProperty.PropertyName == "LabelStyleIdOverride")
                {
                    if (!pt.LabelStyleIdOverride.IsNull)
                    {
                        propValue = (pt.LabelStyleIdOverride.GetObject(OpenMode.ForRead) as LabelStyle).Name;
                    }
                    else
                    {
                        propValue = "";
                    }
                }
                else if (objProperty.PropertyName == "PrimaryPointGroupId")
                {
                    propValue = (pt.PrimaryPointGroupId.GetObject(OpenMode.ForRead) as PointGroup).Name;
                }
                else
                {
                    // Reflection lookup is by exact public property name on the runtime type. For
                    // example, "Elevation" resolves to CogoPoint.Elevation.
                    PropertyInfo valPpty = pt.GetType().GetProperty(objProperty.PropertyName);

                    if (valPpty != null)
                    {
                        try
                        {
                            propValue = valPpty.GetValue(pt);
                        }
                        catch
                        {
                            if (valPpty.PropertyType == typeof(double))
                            {
                                propValue = 0.0;
                            }
                            else if (valPpty.PropertyType == typeof(string))
                            {
                                propValue = "";
                            }
                            else if (valPpty.PropertyType == typeof(short))
                            {
                                // The literal 0 boxes as an int, not a short, so callers receive
                                // an Int32 here.
                                propValue = 0;
                            }
                            else
                            {
                                // For any other property type the result stays null.
                                return propValue;
                            }
                        }
                    }
                    else
                    {
                        return propValue;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // This text is the .NET message for TargetInvocationException. Such errors are
                // dropped silently, while any other error is written through C3DRUtilities before
                // propValue (possibly null) is returned.
                if (ex.Message != "Exception has been thrown by the target of an invocation.")
                {
                    C3DRUtilities.WriteErrorMessage("GetPointProperty", ex.Message);
                }
            }

            return propValue;
        }

        /// <summary>
        /// Finds the UDP by name, then dispatches on its concrete type to the matching typed
        /// GetUDPValue overload. A missing UDP, or a UDP type not listed here, returns null.
        /// </summary>
        public static object GetPointUDPProperty(this CogoPoint pt, string propName)
        {
            try
            {
                UDP udpObj = pt.GetUDPObject(propName);

                if (udpObj == null) return null;

                if (udpObj is UDPString)
                {
                    UDPString udpStr = udpObj as UDPString;
                    return pt.GetUDPValue(udpStr);
                }
                else if (udpObj is UDPBoolean)
                {
                    return pt.GetUDPValue(udpObj as UDPBoolean);
                }
                else if (udpObj is UDPDouble)
                {
                    UDPDouble udpDbl = udpObj as UDPDouble;
                    return pt.GetUDPValue(udpDbl);
                }
                else if (udpObj is UDPEnumeration)
                {
                    return pt.GetUDPValue(udpObj as UDPEnumeration);
                }
                else if (udpObj is UDPInteger)
                {
                    // Integer UDPs are returned as text, so 5 comes back as "5" rather than a
                    // boxed int.
                    return pt.GetUDPValue(udpObj as UDPInteger).ToString();
                }
            }
            catch (System.Exception ex)
            {
                // Errors whose message equals this resource string are not logged; every path
                // through the catch returns null.
                if (ex.Message != Properties.Resources.Operation_is_not_valid_due_to_the_current_state_of_the_object)
                {
                    C3DRUtilities.WriteErrorMessage("GetPointUDPProperty", ex.Message);
                }
            }

            return null;
        }

        public static object GetPointPropertySet(this CogoPoint pt, QueryObjectProperty objProperty)
        {
            if (pt == null) return null;

            // Passes the set name and property name from the query to PropertySetTools. A null
            // point short-circuits to null.
            return PropertySetTools.GetProperty(pt, objProperty.UDPClassificationNameOrPropertySetName, objProperty.PropertyName);
        }

        /// <summary>
        /// Scans the active Civil document's point UDP collection and returns the first UDP whose
        /// name matches exactly; string == is case-sensitive. Returns null when none matches.
        /// </summary>
        public static UDP GetUDPObject(this CogoPoint pt, string udpName)
        {
            foreach (UDP ude in CivilApplication.ActiveDocument.PointUDPs)
            {
                if (ude != null && ude.Name == udpName)
                {
                    return ude;
                }
            }

            return null;
        }

        /// <summary>
        /// A null value is ignored. Each branch converts udpVal for the UDP's type, and any
        /// exception from the conversion or the write is swallowed, so the point keeps its previous
        /// value.
        /// </summary>
        public static void SetUDPValueExt(this CogoPoint pt, UDP udpObj, object udpVal)
        {
            if (udpVal == null) return;

            if (udpObj is UDPString)
            {
                try
                {
                    UDPString udpStr = udpObj as UDPString;

                    // ToString lets any value type be stored in a string UDP.
                    pt.SetUDPValue(udpStr, udpVal.ToString());
                }
                catch (System.Exception)
                {

                }
            }
            else if (udpObj is UDPBoolean)
            {
                try
                {
                    UDPBoolean udpBool = udpObj as UDPBoolean;

                    // The casts on this and the numeric branches are unboxing conversions, so
                    // udpVal must already be of exactly that type.
                    pt.SetUDPValue(udpBool, (bool)udpVal);
                }
                catch (System.Exception)
                {
                }
            }
            else if (udpObj is UDPDouble)
            {
                try
                {
                    UDPDouble udpDbl = udpObj as UDPDouble;

                    // For example, a boxed int 5 passed for a double UDP fails this unbox with an
                    // InvalidCastException, and nothing is written.
                    pt.SetUDPValue(udpDbl, (double)udpVal);
                }
                catch (System.Exception)
                {
                }
            }
            else if (udpObj is UDPEnumeration)
            {
                try
                {
                    UDPEnumeration udpEnu = udpObj as UDPEnumeration;

                    // Enumeration values are passed as text, so the value's ToString must match an
                    // entry of the enumeration.
                    pt.SetUDPValue(udpEnu, udpVal.ToString());
                }
                catch (System.Exception)
                {
                }
            }
            else if (udpObj is UDPInteger)
            {
                try
                {
                    UDPInteger udpInt = udpObj as UDPInteger;

                    // A boxed long, or the string "5", fails this unbox and is skipped.
                    pt.SetUDPValue(udpInt, (int)udpVal);
                }
                catch (System.Exception)
                {
                }
            }
        }

        /// <summary>
        /// GetProperties runs first, so the point's attribute groups, keyed by name, are ready to
        /// pass to FillSHPFileInfo once the core fields are set. StyleName reads StyleId directly,
        /// with no point-group fallback.
        /// </summary>
        public static SHPPoint GetSHPPointData(this CogoPoint pt, SHPPoints shpPoints)
        {
            Dictionary<string, List<SHPAttribute>> propertyGroups = pt.GetProperties();
            SHPPoint shpPoint = new SHPPoint(shpPoints);

            shpPoint.Easting = Formatter.FormatCoordinate(pt.Easting);
            shpPoint.FullDescription = pt.FullDescription;
            shpPoint.LayerName = pt.Layer;
            shpPoint.Name = pt.PointName;
            shpPoint.Northing = Formatter.FormatCoordinate(pt.Northing);
            shpPoint.ObjId = pt.ObjectId;
            shpPoint.PointNumber = pt.PointNumber;
            shpPoint.RawDescription = pt.RawDescription;
            shpPoint.StyleName = (pt.StyleId.GetObject(OpenMode.ForRead) as StyleBase).Name;
            pt.FillSHPFileInfo(propertyGroups, shpPoint);

            return shpPoint;
        }

        /// <summary>
        /// DBPoint counterpart: coordinates come from Position, and the COGO-only fields get "" or
        /// 0 before the attribute groups are handed to FillSHPFileInfo.
        /// </summary>
        public static SHPPoint GetSHPPointData(this DBPoint pt, SHPPoints shpPoints)
        {
            Dictionary<string, List<SHPAttribute>> propertyGroups = pt.GetProperties();
            SHPPoint shpPoint = new SHPPoint(shpPoints);

            shpPoint.Easting = Formatter.FormatCoordinate(pt.Position.X);
            shpPoint.FullDescription = "";
            shpPoint.LayerName = pt.Layer;
            shpPoint.Name = "";
            shpPoint.Northing = Formatter.FormatCoordinate(pt.Position.Y);
            shpPoint.ObjId = pt.ObjectId;
            shpPoint.PointNumber = 0;
            shpPoint.RawDescription = "";
            shpPoint.StyleName = "";
            pt.FillSHPFileInfo(propertyGroups, shpPoint);

            return shpPoint;
        }
    }
}
