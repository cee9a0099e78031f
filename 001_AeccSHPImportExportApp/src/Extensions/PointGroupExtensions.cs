/*
 * Adds one Civil 3D point, by number or by name, to a point group by appending it to the include
 * list of the group's standard query and writing the query back. Negative numbers, empty names,
 * null groups and the all-points group are ignored, and any error is reported on the active
 * document's command line instead of being thrown.
 */
using System;
using Autodesk.Civil;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.Civil.DatabaseServices;

namespace AeccSHPImportExportApp.Extensions
{
    using AeccSHPImportExportApp.Properties;
    using Document = Autodesk.AutoCAD.ApplicationServices.Document;

    public static class PointGroupExtensions
    {
        /// <summary>
        /// Adds the point by number to point group.
        /// </summary>
        /// <param name="ptGroup">The point group.</param>
        /// <param name="ptNumber">The pt number.</param>
        public static void AddPointByNumberToPointGroup(this PointGroup ptGroup, int ptNumber)
        {
            // Zero passes this check; only negative numbers are rejected.
            if (ptNumber < 0) return;

            if (ptGroup == null) return;

            try
            {
                if (ptGroup.Name == Resources._All_Points) return;

                // If the group's query is not a standard query, a new empty standard query is
                // built and set in its place, holding only this number.
                var ptQuery = ptGroup.GetQuery() as StandardPointGroupQuery;
                if (ptQuery == null)
                {
                    ptQuery = new StandardPointGroupQuery();
                }

                if (string.IsNullOrEmpty(ptQuery.IncludeNumbers))
                {
                    ptQuery.IncludeNumbers = ptNumber.ToString();
                }
                else
                {
                    // The include list is comma separated: a list "5,7" with point 12 becomes
                    // "5,7,12"; a number already present is appended again.
                    ptQuery.IncludeNumbers = ptQuery.IncludeNumbers + "," + ptNumber.ToString();
                }

                ptGroup.SetQuery(ptQuery);
            }
            catch (Exception ex)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                doc.Editor.WriteMessage(
                    "\n" + 
                    Resources.Error_Adding_to_point_group_ + 
                    ex.Message);
            }
        }

        /// <summary>
        /// Adds the point by number to point group.
        /// </summary>
        /// <param name="ptGroup">The point group.</param>
        /// <param name="ptName">Name of the pt.</param>
        public static void AddPointByNameToPointGroup(this PointGroup ptGroup, string ptName)
        {
            if (string.IsNullOrEmpty(ptName)) return;

            if (ptGroup == null) return;

            try
            {
                if (ptGroup.Name == Resources._All_Points) return;

                var ptQuery = ptGroup.GetQuery() as StandardPointGroupQuery;
                if (ptQuery == null)
                {
                    ptQuery = new StandardPointGroupQuery();
                }

                if (string.IsNullOrEmpty(ptQuery.IncludeNames))
                {
                    ptQuery.IncludeNames = ptName;
                }
                else
                {
                    // Names are appended the same way, without a check for names already listed.
                    ptQuery.IncludeNames = ptQuery.IncludeNames + "," + ptName;
                }

                ptGroup.SetQuery(ptQuery);
            }
            catch (Exception ex)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                doc.Editor.WriteMessage("\n" + Resources.Error_Adding_to_point_group_ + ex.Message);
            }
        }
    }
}
