/*
 * Copies each Classification in a collection into a plain ClassificationInfo record, carrying over
 * its names, keynote fields, lock flag and space-binding flag.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;

namespace AeccSHPImportExportApp.Extensions
{
    public static class ClassificationCollectionExtensions
    {
        public static List<PropertySets.ClassificationInfo> GetClassificationInfo(this ClassificationCollection classColl)
        {
            List<PropertySets.ClassificationInfo> classInfo = new List<PropertySets.ClassificationInfo>();

            foreach (Classification cl in classColl)
            {
                PropertySets.ClassificationInfo tmpClInfo = new PropertySets.ClassificationInfo();
                tmpClInfo.AlternateName = cl.AlternateName;
                tmpClInfo.AutomaticallyBoundSpaces = cl.AutomaticallyBoundSpaces;
                // Nested classifications are converted by this same method recursively, so the
                // records follow the whole tree. An empty child collection gives an empty list.
                tmpClInfo.Classifications = cl.Classifications.GetClassificationInfo();
                tmpClInfo.IsLocked = cl.IsLocked;
                tmpClInfo.Keynote = cl.Keynote;
                tmpClInfo.KeynoteValue = cl.KeynoteValue;
                tmpClInfo.LocalizedName = cl.LocalizedName;
                tmpClInfo.Name = cl.Name;
                classInfo.Add(tmpClInfo);
            }

            return classInfo;
        }
    }
}
