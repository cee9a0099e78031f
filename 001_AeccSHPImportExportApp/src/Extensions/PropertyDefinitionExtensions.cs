/*
 * Copies the settings of the list definition attached to a property-set property definition into a
 * ListDefinitionInfo.
 */
using System;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;

namespace AeccSHPImportExportApp.Extensions
{
    public static class PropertyDefinitionExtensions
    {
        /// <summary>
        /// Returns null for a null propDef or a null list id. If the id does not open as a
        /// ListDefinition, it returns an empty ListDefinitionInfo. The definition is opened for
        /// read only.
        /// </summary>
        public static AeccSHPImportExportApp.PropertySets.ListDefinitionInfo GetListDefinitionInfo(this PropertyDefinition propDef)
        {
            if ((propDef == null))
            {
                return null;
            }
            AeccSHPImportExportApp.PropertySets.ListDefinitionInfo returnVal = new AeccSHPImportExportApp.PropertySets.ListDefinitionInfo();
            if ((propDef.ListDefinitionId == Autodesk.AutoCAD.DatabaseServices.ObjectId.Null))
            {
                return null;
            }
            ListDefinition listDef = (propDef.ListDefinitionId.GetObject(Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as ListDefinition);
            if ((listDef != null))
            {
                returnVal.AllowToVary = listDef.AllowToVary;
                returnVal.AlternateName = listDef.AlternateName;
                returnVal.AppliesToAll = listDef.AppliesToAll;
                returnVal.AppliesToFilter = listDef.AppliesToFilter;
                returnVal.AutomaticallyBoundSpaces = listDef.AutomaticallyBoundSpaces;
                returnVal.Classifications = listDef.Classifications.GetClassificationInfo();
                returnVal.IsLocked = listDef.IsLocked;
                // Reading the keynote may throw. When the message is "eKeyNotFound", that text is
                // stored in both keynote fields. Any other exception is swallowed, and both fields
                // stay unset.
                try
                {
                    returnVal.Keynote = listDef.Keynote;
                    returnVal.KeynoteValue = listDef.KeynoteValue;
                }
                catch (Exception err)
                {
                    if (err.Message == "eKeyNotFound")
                    {
                        returnVal.Keynote = "eKeyNotFound";
                        returnVal.KeynoteValue = "eKeyNotFound";
                    }
                }
                returnVal.LocalizedName = listDef.LocalizedName;
                returnVal.Name = listDef.Name;
            }
            return returnVal;
        }
    }
}
