/*
 * View model for choosing point groups: it holds the candidate items in an observable list for
 * binding, and the checked ones are read back from it. Each item's IsChecked flag is the only
 * selection state kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Points
{
    public class SelectPointGroupsModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Gets and sets the items for the list box in the select point groups window
        /// </summary>
        public ObservableCollection<Civil3DItem> PointGroupItems { get; set; }

        #endregion

        #region Constructors

        public SelectPointGroupsModel()
        {
            this.PointGroupItems = new ObservableCollection<Civil3DItem>();
        }

        public SelectPointGroupsModel(List<Civil3DItem> ptGroupItms)
        {
            // The list's items are copied into a new collection, so later adds or removes on the
            // caller's list do not show here, but the item objects are shared.
            this.PointGroupItems = new ObservableCollection<Civil3DItem>(ptGroupItms);
        }

        #endregion

        #region Public Functions

        public List<Civil3DItem> GetSelectedPointGroups()
        {
            // Returns the checked items in collection order, or an empty list if none are checked.
            return this.PointGroupItems.Where(p => p.IsChecked).ToList();
        }

        #endregion
    }
}
