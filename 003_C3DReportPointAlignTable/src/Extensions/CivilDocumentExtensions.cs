/*
 * Builds name-and-ObjectId lists of the drawing's alignments and point groups. Each object is
 * opened for read through ObjectId.GetObject, which needs a transaction already started by the
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3DReportPointAlignTable.Points;

namespace C3DReportPointAlignTable.Extensions
{
    public static class CivilDocumentExtensions
    {
        /// <summary>
        /// Function to get all horizontal alignments in drawing.
        /// </summary>
        /// <param name="civDoc"></param>
        /// <returns></returns>
        public static List<Civil3DItem> GetAlignmentItems(this CivilDocument civDoc)
        {
            List<Civil3DItem> retAligns = new List<Civil3DItem>();
            ObjectIdCollection alignIds = civDoc.GetAlignmentIds();
            foreach (ObjectId objId in alignIds)
            {
                Alignment align = objId.GetObject(OpenMode.ForRead) as Alignment;
                Civil3DItem item = new Civil3DItem();
                item.ObjId = objId;
                item.Name = align.Name;
                retAligns.Add(item);
            }
            // The list is sorted by name before the placeholder is inserted. The <None> entry with
            // ObjectId.Null therefore always sits at index 0, and with no alignments the list
            // holds only that entry.
            retAligns = retAligns.OrderBy(x => x.Name).ToList();
            Civil3DItem none = new Civil3DItem();
            none.Name = "<None>";
            none.ObjId = ObjectId.Null;
            retAligns.Insert(0, none);
            return retAligns;

        }

        /// <summary>
        /// Function to get all Point Groups in Drawing.
        /// </summary>
        /// <param name="civDoc"></param>
        /// <returns></returns>
        public static List<Civil3DItem> GetPointGroupItems(this CivilDocument civDoc)
        {
            List<Civil3DItem> retPG = new List<Civil3DItem>();

            // Point groups stay in collection order, unsorted and with no <None> entry, and also
            // carry each group's description.
            PointGroupCollection pgIds = civDoc.PointGroups;
            foreach (ObjectId objId in pgIds)
            {
                PointGroup civPG = objId.GetObject(OpenMode.ForRead) as PointGroup;
                Civil3DItem item = new Civil3DItem() {
                    Name = civPG.Name,
                    Description = civPG.Description,
                    ObjId = civPG.ObjectId
                };
                retPG.Add(item);
            }
            return retPG;
        }
    }
}
