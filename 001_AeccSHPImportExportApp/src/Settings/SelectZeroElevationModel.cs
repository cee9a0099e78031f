/*
 * Backs the zero-elevation choice: it offers the shapefile's attribute names and turns the saved
 * attribute value into either an all-points flag or a chosen attribute.
 */
using System.Collections.Generic;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// Which imported points get zero elevation: all of them, or those whose attribute reads as
    /// true.
    /// </summary>
    public class SelectZeroElevationModel : BaseViewModel
    {
        private bool _shouldAssignZeroToAllPts;
        private string _attributeName;

        public SelectZeroElevationModel(List<string> attributeNames, string attributeName) : base(null)
        {
            AttributeNames = attributeNames;
            // Null, empty or "*" select all points and clear AttributeName: "*" gives true and
            // null, while "IsZero" gives false and "IsZero".
            ShouldAssignZeroToAllPts = string.IsNullOrEmpty(attributeName) || attributeName == "*";
            AttributeName = ShouldAssignZeroToAllPts ? null : attributeName;
        }

        public List<string> AttributeNames { get; set; }

        public bool ShouldAssignZeroToAllPts
        {
            get { return _shouldAssignZeroToAllPts; }
            set { SetProperty(ref _shouldAssignZeroToAllPts, value); }
        }

        public string AttributeName
        {
            get { return _attributeName; }
            set { SetProperty(ref _attributeName, value); }
        }
    }
}
