/*
 * Declares one enum; Attribute, at zero, is its default value.
 */
using System;
using Autodesk.AecBase;

namespace AeccSHPImportExportApp.Settings
{
    #region Enum

    public enum DynamicSettingType
    {
        Attribute = 0,
        DynamicBlockProperty = 1,
        BlockProperty = 2,
    }
    #endregion
}
