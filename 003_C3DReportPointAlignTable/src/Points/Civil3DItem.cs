/*
 * Wraps one Civil 3D object as a grid row with a display name, an ObjectId, a description and a
 * check state. ToString returns Name so list controls show it. Equals and GetHashCode compare by
 * all three data fields, so two separately built items for the same object count as equal.
 * GetAlignmentFromObjId picks an item out of a list by its ObjectId.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// This class is intended to be used for binding Civil 3D data to grids, when a plain binding isn't desired.
    /// </summary>
    public class Civil3DItem : BaseViewModel
    {
        private bool _isChecked;

        public string Name { get; set; }

        public ObjectId ObjId { get; set; }

        public string Description { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            // The setter raises no change notification, so a bound control will not refresh if
            // this is set from code.
            set { _isChecked = value; }
        }

        /// <summary>
        /// Starts with empty strings and ObjectId.Null rather than nulls, so Equals and ToString
        /// work on a fresh item.
        /// </summary>
        public Civil3DItem()
        {
            Name = "";
            ObjId = ObjectId.Null;
            Description = "";
        }

        /// <summary>
        /// Returns the alignment from a list of alignment civil 3d items.
        /// </summary>
        /// <param name="objId"></param>
        /// <param name="alignItems"></param>
        /// <returns></returns>
        public static Civil3DItem GetAlignmentFromObjId(ObjectId objId, List<Civil3DItem> alignItems)
        {
            // Returns the first item whose ObjId matches, or null if none does. An empty list, or
            // ObjectId.Null not present in it, gives null.
            List<Civil3DItem> retList = alignItems.Where(a => a.ObjId == objId).ToList();
            if (retList.Count() > 0)
            {
                return retList[0];
            }

            return null;
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var other = obj as Civil3DItem;

            if (other == null)
            {
                return false;
            }

            // IsChecked is left out, so checking or unchecking an item does not change its
            // equality.
            if (Name == other.Name && ObjId == other.ObjId && Description == other.Description)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Null and empty strings are both skipped, which is consistent with Equals. With both
            // strings empty the result is 27 * 7 + ObjId.GetHashCode(), that is 189 plus the id
            // hash.
            int hash = 27;

            if (!string.IsNullOrEmpty(Name))
            {
                hash = (hash * 7) + Name.GetHashCode();
            }

            if (!string.IsNullOrEmpty(Description))
            {
                hash = (hash * 7) + Description.GetHashCode();
            }

            hash = (hash * 7) + ObjId.GetHashCode();

            return hash;
        }
    }
}
