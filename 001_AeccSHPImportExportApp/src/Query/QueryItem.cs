/*
 * Query item that adds a bindable list of candidate values to QueryItemBase, together with a
 * public method that raises the change notification for any named property.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.Extensions;

namespace AeccSHPImportExportApp.Query
{
    public class QueryItem : QueryItemBase
    {
        public ObservableCollection<object> PossibleValues { get; set; }

        public QueryItem() 
        { 
        }

        public void UpdateProperty(string name)
        {
            this.NotifyPropertyChanged(name);
        }
    }
}
