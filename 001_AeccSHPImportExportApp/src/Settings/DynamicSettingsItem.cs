using System;
using Autodesk.AecBase;

namespace AeccSHPImportExportApp.Settings
{
    #region Enum

    /// <summary>
    /// Zero is Attribute, so an unset value reads as Attribute.
    /// </summary>
    public enum DynamicSettingType
    {
        Attribute = 0,
        DynamicBlockProperty = 1,
        BlockProperty = 2,
    }

    /// <summary>
    /// Members run from zero with no gaps, Site being the default.
    /// </summary>
    public enum SelectItemType
    {
        Site = 0,
        Layer = 1,
        PointStyle = 2,
        PointLabelStyle = 3,
        FeatureLineStyle = 4,
        DescriptionKeySet = 5,
        DescriptionKey = 6,
    }
    #endregion
}
