/*
 * Copies a list of object ids, in order, into an ObjectIdCollection.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace C3DReportPointAlignTable.Extensions
{
    public static class ListExtensions
    {
        public static ObjectIdCollection ToObjectIdCollection(this List<ObjectId> objIds)
        {
            var oIdCol = new ObjectIdCollection();
            foreach (var id in objIds)
                oIdCol.Add(id);

            return oIdCol;
        }
    }
}
