/*
 * Reads drawing-level data for the report table: the names and ids of AutoCAD table styles, the
 * property set definitions that can apply to Cogo points, and a drawing scale factor. Table style
 * lookups open the table style dictionary inside a short read-only transaction. When a requested
 * style name is missing, they fall back to the drawing's current style. The property set scan
 * turns each matching definition into one ObjectProperty per property. GetScale relies on
 * IsInLayoutPaper, which compares the active editor's current viewport with the paper space
 * viewport.
 */
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using C3DReportPointAlignTable.Points;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C3DReportPointAlignTable.Extensions
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Returns all available AutoCAD Table Styles.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static List<string> GetACADTableNames(this Database db)
        {
            var names = new List<string>();
            using (var trans = db.TransactionManager.StartTransaction())
            {
                var tableStyleDictionaryId = db.TableStyleDictionaryId;
                // Only the dictionary keys, which are the style names, are collected, in the
                // dictionary's enumeration order.
                foreach (DBDictionaryEntry record in (DBDictionary)tableStyleDictionaryId.GetObject(OpenMode.ForRead))
                    names.Add(record.Key);
            }
            return names;
        }

        /// <summary>
        /// Returns Table Style By Name.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static ObjectId GetACADTableStyleByName(this Database db, string tableName)
        {
            ObjectId tableStyle;
            using (var trans = db.TransactionManager.StartTransaction())
            {
                var tableStyleDictionaryId = db.TableStyleDictionaryId;
                var tableStyleDBDictionary = (DBDictionary)tableStyleDictionaryId.GetObject(OpenMode.ForRead);
                // An unknown name yields the drawing's current table style instead of
                // ObjectId.Null, so callers get a usable style id either way.
                if (tableStyleDBDictionary.Contains(tableName))
                    tableStyle = tableStyleDBDictionary.GetAt(tableName);
                else
                    tableStyle = db.Tablestyle;
            }
            return tableStyle;
        }

        /// <summary>
        /// Get the collection of a Property Object for use as available properties in a Style.
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static ObservableCollection<ObjectProperty> GetPropertySetInformation(this Database db)
        {
            var pointProperties = new ObservableCollection<ObjectProperty>();

            var dict = new DictionaryPropertySetDefinitions(db);
            foreach (ObjectId id in dict.Records)
            {
                var propSetDef = id.GetObject(OpenMode.ForRead) as PropertySetDefinition;

                var pointType = RXObject.GetClass(typeof(CogoPoint));
                // A definition is kept if it applies to all objects, or if its filter names the
                // Cogo point class by its runtime class name or by the literal "Cogo Point".
                if (propSetDef.AppliesToAll || propSetDef.AppliesToFilter.Contains(pointType.Name) ||
                    propSetDef.AppliesToFilter.Contains("Cogo Point"))
                {
                    foreach (PropertyDefinition def in propSetDef.Definitions)
                    {
                        // The display name adds the "(PS)" prefix and joins the set and property
                        // names, so set "Survey" with property "Code" shows as "(PS) Survey:
                        // Code".
                        var objProp = new ObjectProperty
                        {
                            DisplayPropertyName = $"(PS) {propSetDef.Name}: {def.Name}",
                            ObjType = ObjectType.PropertySet,
                            PropertyName = def.Name,
                            UDPClassificationNameOrPropertySetName = propSetDef.Name,
                        };
                        pointProperties.Add(objProp);
                    }
                }
            }

            return pointProperties;
        }

        public static double GetScale(this Database db)
        {
            if (db.IsInLayoutPaper())
                return 1;
            // Outside a paper space layout the result is the inverse of the current annotation
            // scale, so a Scale of 0.02 returns 50. In paper space the factor stays 1.
            return 1/db.Cannoscale.Scale;
        }

        public static bool IsInLayoutPaper(this Database db)
        {
            // The editor comes from the active document, not from db, so the result reflects
            // whichever drawing is currently active.
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;

            //No Viewport
            if (db.TileMode)
                return false;

            //No Paper Space
            if (db.PaperSpaceVportId == ObjectId.Null)
                return false;

            //No CurrentViewport
            if (ed.CurrentViewportObjectId == ObjectId.Null)
                return false;

            //In Layout
            if (ed.CurrentViewportObjectId == db.PaperSpaceVportId)
                return true;

            return false;
        }
    }
}
