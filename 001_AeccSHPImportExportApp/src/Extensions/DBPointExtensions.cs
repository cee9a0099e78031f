/*
 * Reads values from a DBPoint using a query property descriptor. GetPointProperty maps the names
 * Easting, Northing and Elevation to the X, Y and Z of the point's Position. For any other name it
 * reads a public property of that name by reflection. GetPointPropertySet passes the descriptor's
 * property set name and property name to PropertySetTools. Both methods return null for a null
 * point.
 */
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Query;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Reflection;

namespace AeccSHPImportExportApp.Extensions
{
    public static class DBPointExtensions
    {
        /// <summary>
        /// This extension method gets a property value from a SDF point class object
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="objProperty"></param>
        /// <returns></returns>
        public static object GetPointProperty(this DBPoint pt, QueryObjectProperty objProperty)
        {
            if (pt == null)
                return null;
            try
            {
                // The reflection lookup runs before the coordinate names are checked. A null
                // PropertyName makes GetProperty throw, the outer catch swallows the exception,
                // and the method returns null.
                var prop = pt.GetType().GetProperty(objProperty.PropertyName);
                if (objProperty.PropertyName == "Easting")
                    return pt.Position.X;
                if (objProperty.PropertyName == "Northing")
                    return pt.Position.Y;
                if (objProperty.PropertyName == "Elevation")
                    return pt.Position.Z;
                if (prop != null)
                {
                    try
                    {
                        if (prop != null)
                            return prop.GetValue(pt);
                    }
                    catch
                    {
                        // If the property getter throws, double, string and short properties fall
                        // back to 0.0, an empty string and 0. A property of any other type ends
                        // with null.
                        if (prop.PropertyType == typeof(double))
                            return 0.0;
                        if (prop.PropertyType == typeof(string))
                            return "";
                        if (prop.PropertyType == typeof(short))
                            return 0;
                    }
                }
            }
            catch { }

            // The method reaches here for a name that matches no public property, for a lookup
            // that threw, or for a failed getter whose type has no fallback.
            return null;
        }

        /// <summary>
        /// This extension method gets a property set value from a SDF point class object
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="objProperty"></param>
        /// <returns></returns>
        public static object GetPointPropertySet(this DBPoint pt, QueryObjectProperty objProperty)
        {
            if (pt == null)
                return null;
            return PropertySetTools.GetProperty(pt, objProperty.UDPClassificationNameOrPropertySetName, objProperty.PropertyName);
        }
    }
}
