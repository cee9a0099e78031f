using System.Collections.Generic;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// Explicit values start at 1; the constructor maps each one to a help topic id.
    /// </summary>
    public enum SelectItemType
    {
        Site = 1,
        Layer = 2,
        PointStyle = 3,
        PointLabelStyle = 4,
        FeatureLineStyle = 5,
        DescriptionKeySet = 6,
        DescriptionKey = 7
    }

    public class SelectItemModel : BaseViewModel
    {
        #region Private Fields

        private string _helpId;

        #endregion

        #region Public Properties

        public string Title { get; set; }
        public string LabelContent { get; set; }
        public List<object> Items { get; set; }
        public object SelectedItem { get; set; }
        public string SelectedValuePath { get; set; }
        public List<string> ExistingNames { get; set; }
        public string HelpId { get { return _helpId; } }

        #endregion

        #region Public Constructors

        /// <summary>
        /// A value outside the switch leaves HelpId null.
        /// </summary>
        public SelectItemModel(SelectItemType itmType) : base(null)
        {
            switch (itmType)
            {
                case SelectItemType.Site:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_SITE_DLG";
                    break;
                case SelectItemType.Layer:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_LAYER_DLG";
                    break;
                case SelectItemType.PointStyle:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_POINT_STYLE_DLG";
                    break;
                case SelectItemType.PointLabelStyle:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_POINT_LABEL_STYLE_DLG";
                    break;
                case SelectItemType.FeatureLineStyle:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_FEATURELINE_STYLE_DLG";
                    break;
                case SelectItemType.DescriptionKeySet:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_DESCRIPTION_KEY_SET_DLG";
                    break;
                case SelectItemType.DescriptionKey:
                    _helpId = "IDH_AECC_IMPORT_SHP_SELECT_ITEM_DESCRIPTION_KEY_DLG";
                    break;
            }
        }

        #endregion
    }
}
