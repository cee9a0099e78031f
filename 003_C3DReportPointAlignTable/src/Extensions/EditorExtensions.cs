/*
 * Wraps interactive editor prompts for picking one alignment, selecting Cogo points, and picking
 * one AutoCAD table. Each helper limits what the user can pick. A cancelled or empty response
 * becomes null, an empty list or ObjectId.Null. Point selection returns Civil3DItem entries that
 * carry each point's name and object id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using C3DReportPointAlignTable.Points;
using System.Collections.Generic;

namespace C3DReportPointAlignTable.Extensions
{
    public static class EditorExtensions
    {
        /// <summary>
        /// Prompts a user for an alignment
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="alignItems"></param>
        /// <returns>A object representing the selected alignment, or null if none was selected.</returns>
        public static Civil3DItem GetAlignment(this Editor ed, List<Civil3DItem> alignItems)
        {
            
                var peo = new PromptEntityOptions("\nSelect alignment: ");
                peo.SetRejectMessage("\nObject is not an alignment");
                // The second argument also lets the user pick subclasses of Alignment.
                peo.AddAllowedClass(typeof(Alignment), true);
                // With AllowNone the user may press Enter. That status is not OK, so the method
                // then returns null.
                peo.AllowNone = true;
                peo.AllowObjectOnLockedLayer = true;
                var per = ed.GetEntity(peo);

                if (per.Status == PromptStatus.OK)
                    return Civil3DItem.GetAlignmentFromObjId(per.ObjectId, alignItems);
            
            return null;
        }

        public static List<Civil3DItem> GetPoints(this Editor ed)
        {
            var items = new List<Civil3DItem>();

            // DXF group code 0 filters by entity type, so only Cogo points can be selected.
            var filter = new SelectionFilter(new[] { new TypedValue(0, RXObject.GetClass(typeof(CogoPoint)).DxfName) });
            var opts = new PromptSelectionOptions
            {
                MessageForRemoval = "\nRemove point: ",
                MessageForAdding = "\nSelect points: "
            };
            var selRes = ed.GetSelection(opts, filter);
            if (selRes.Status == PromptStatus.OK)
            {
                // Items are added in selection-set order.
                foreach (var id in selRes.Value.GetObjectIds())
                {
                    var point = id.GetObject(OpenMode.ForRead) as CogoPoint;
                    var item = new Civil3DItem
                    {
                        Name = point.PointName,
                        ObjId = id
                    };

                    items.Add(item);
                }
            }

            return items;
        }

        public static ObjectId GetAutoCADTable(this Editor ed)
        {
            //Ask the user to select a table
            var peo = new PromptEntityOptions("\nSelect AutoCAD Table: ");
            peo.SetRejectMessage("\nObject is not an AutoCAD Table");
            peo.AddAllowedClass(typeof(Table), true);
            peo.AllowNone = true;
            // Unlike the alignment prompt, this prompt rejects tables on locked layers.
            peo.AllowObjectOnLockedLayer = false;
            var per = ed.GetEntity(peo);

            if (per.Status == PromptStatus.OK)
                return per.ObjectId;

            return ObjectId.Null;
        }
    }
}
