using System.Collections.ObjectModel;
using System.Linq;

namespace AeccSHPImportExportApp.UI
{
    /// <summary>
    /// The check tree of property sets (or object property groups) and their properties, as the
    /// settings and export windows show it.
    /// </summary>
    public class PropertySetInfoTreeViewModel : BaseViewModel
    {
        public PropertySetInfoTreeViewModel() : base(null)
        {
            PropSetInfo = new ObservableCollection<PropertySetInfoTreeView>();
        }

        public ObservableCollection<PropertySetInfoTreeView> PropSetInfo { get; set; }

        public void ChangeExpandAll(bool isExpanded)
        {
            foreach (var propSet in PropSetInfo)
            {
                propSet.IsExpanded = isExpanded;
            }
        }

        public void ChangeCheckAll(bool isChecked)
        {
            foreach (var propSet in PropSetInfo)
            {
                propSet.IsChecked = isChecked;
            }
        }
    }

    /// <summary>
    /// One property set: checked when all its properties are, unchecked when none are, and null
    /// (partly) in between. Checking or unchecking it does the same to all its properties.
    /// </summary>
    public class PropertySetInfoTreeView : BaseViewModel
    {
        private bool? _isChecked = false;
        private bool _isExpanded;

        public PropertySetInfoTreeView() : base(null)
        {
            PropSetNames = new ObservableCollection<PropertySetAttInfoTreeView>();
        }

        public string AttName { get; set; }
        public ObservableCollection<PropertySetAttInfoTreeView> PropSetNames { get; set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetProperty(ref _isExpanded, value); }
        }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (!SetProperty(ref _isChecked, value)) return;
                NotifyPropertyChanged("UseName");
                if (value.HasValue)
                {
                    foreach (var att in PropSetNames)
                    {
                        att.SetChecked(value.Value);
                    }
                }
            }
        }

        /// <summary>
        /// True when the set is wholly or partly checked.
        /// </summary>
        public bool UseName
        {
            get { return IsChecked != false; }
            set { IsChecked = value; }
        }

        /// <summary>
        /// Sets the check state from the properties' states.
        /// </summary>
        public void UpdateIsChecked()
        {
            bool? state = null;
            if (PropSetNames.Count > 0 && PropSetNames.All(p => p.UseName)) state = true;
            else if (PropSetNames.All(p => !p.UseName)) state = false;
            if (SetProperty(ref _isChecked, state, "IsChecked")) NotifyPropertyChanged("UseName");
        }
    }

    /// <summary>
    /// One property of a set; changing its check updates the set.
    /// </summary>
    public class PropertySetAttInfoTreeView : BaseViewModel
    {
        private bool _isChecked;

        public PropertySetAttInfoTreeView() : base(null)
        {
        }

        public string AttName { get; set; }
        public PropertySetInfoTreeView Parent { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetChecked(value);
                Parent?.UpdateIsChecked();
            }
        }

        public bool UseName
        {
            get { return IsChecked; }
            set { IsChecked = value; }
        }

        internal void SetChecked(bool value)
        {
            if (SetProperty(ref _isChecked, value, "IsChecked")) NotifyPropertyChanged("UseName");
        }
    }
}
