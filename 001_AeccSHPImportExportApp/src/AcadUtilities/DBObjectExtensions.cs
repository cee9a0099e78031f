using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;

namespace AcadUtilities.Extensions
{
    /// <summary>
    /// Property-set values of a drawing object, read through PropertySetTools.
    /// </summary>
    public static class DBObjectExtensions
    {
        /// <summary>
        /// The object's property-set values, grouped by property-set name.
        /// </summary>
        public static Dictionary<string, List<SHPAttribute>> GetProperties(this DBObject obj)
        {
            return PropertySetTools.GetProperties(obj);
        }

        /// <summary>
        /// One value of one property set, or null when the object has no such value.
        /// </summary>
        public static object GetProperty(this DBObject obj, string psName, string propName)
        {
            return PropertySetTools.GetProperty(obj, psName, propName);
        }

        /// <summary>
        /// Fills the import information of a palette entry from the object's shapefile-information
        /// property set (file name and folder, import event, file and import dates).
        /// </summary>
        public static void FillSHPFileInfo(this DBObject obj, Dictionary<string, List<SHPAttribute>> propertyGroups, SHPBase shpObj)
        {
            if (propertyGroups == null || !propertyGroups.TryGetValue(PropertySetTools.ShapeFileInformationPropertySetName, out List<SHPAttribute> atts))
            {
                return;
            }
            string Value(string name) => atts.FirstOrDefault(a => a.AttributeName == name)?.AttributeValue?.ToString();

            shpObj.SHPFileName = Value(PropertySetTools.SHPFileNamePropertyName);
            shpObj.SHPFilePath = Value(PropertySetTools.SHPFilePathPropertyName);
            shpObj.ImportEventName = Value(PropertySetTools.ImportEventNamePropertyName);
            if (DateTime.TryParseExact(Value(PropertySetTools.SHPFileDatePropertyName), @"MM\/dd\/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fileDate))
            {
                shpObj.SHPFileDate = fileDate;
            }
            if (DateTime.TryParseExact(Value(PropertySetTools.ImportDatePropertyName), @"MM\/dd\/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime importDate))
            {
                shpObj.ImportDate = importDate;
            }
        }
    }
}
