/*
 * Holds the settings for one group of feature lines in a shapefile import/export, and resolves
 * them against the active drawing. Its setters raise change notifications so a bound UI stays in
 * step. The style and layer lookups lazily fill the shared caches in AllSettings.DwgSettings. Each
 * lookup falls back to the command's current setting set when this entry leaves a value blank or
 * unmatched. CopyTo makes an independent copy through an XML round trip and then rebuilds the Use
 * flags, which are not serialized.
 */
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using AeccSHPImportExportApp.Extensions;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using System.Data;
using AeccSHPImportExportApp.UI;
using Autodesk.Aec.PropertyData.DatabaseServices;
using System;
using System.Text;
// ReSharper disable UnusedMember.Global

namespace AeccSHPImportExportApp.Settings
{
    public class FeatureLineSetting : SHPSetting
    {
        /// <summary>
        /// Not serialized; FillUseValues derives it from whether SiteName holds text.
        /// </summary>
        private bool _useSiteName;
        private string _siteName;
        private bool _isPolyline;
        private bool _is3dPolyline;
        /// <summary>
        /// Lazily created backing field for PrevValues, excluded from XML.
        /// </summary>
        private FeatureLineSetting _prevValues;

        [XmlIgnore]
        public bool UseSiteName
        {
            get
            {
                return _useSiteName;
            }
            set
            {
                _useSiteName = value;
                NotifyPropertyChanged("UseSiteName");
            }
        }
        public string SiteName
        {
            get { return _siteName; }
            // SiteNameUI is computed from SiteName, so it is notified here too to refresh bindings
            // on it.
            set { _siteName = value; NotifyPropertyChanged("SiteName"); NotifyPropertyChanged("SiteNameUI"); }
        }
        [XmlIgnore]
        public string SiteNameUI
        {
            get
            {
                // A null name passes through unchanged instead of failing in ToUpper.
                if (_siteName == null) return _siteName;
                // The token match ignores case, so "{siteless}" and "{SITELESS}" both show as
                // AllSettings.SitelessName; any other name is shown as stored.
                return _siteName.ToUpper() == "{SITELESS}" ? AllSettings.SitelessName : _siteName;
            }
        }

        public bool IsPolyline
        {
            get { return _isPolyline; }
            set { _isPolyline = value; NotifyPropertyChanged("IsPolyline"); }
        }
        public bool Is3dPolyline
        {
            get { return _is3dPolyline; }
            set { _is3dPolyline = value; NotifyPropertyChanged("Is3dPolyline"); }
        }

        public FeatureLineSetting()
        {
            IsPolyline = false;
            Is3dPolyline = false;
            Priority = 1;
        }

        /// <summary>
        /// Tries this entry's StyleName first, then the set's FeatureLineStyleName, and otherwise
        /// returns the first cached style. If several styles share a name, the first match wins.
        /// </summary>
        public ObjectId GetFeatureLineStyleObjId(AllSettings cmdSettings)
        {
            // Reads the drawing's styles only once, then reuses the shared cache on later calls.
            if (AllSettings.DwgSettings.FeatureLineStyles == null)
            {
                CivilDocument doc = CivilApplication.ActiveDocument;
                AllSettings.DwgSettings.FeatureLineStyles = doc.GetFeatureLineStyles();
            }
            List<StyleItem> flStyles = GetFeatureLineStyleObjId(StyleName);
            if (flStyles.Count() > 0)
                return flStyles[0].StyleId;
            flStyles = GetFeatureLineStyleObjId(cmdSettings.CurrentSettingSet.FeatureLineStyleName);
            if (flStyles.Count() > 0)
                return flStyles[0].StyleId;
            return AllSettings.DwgSettings.FeatureLineStyles[0].StyleId;
        }

        private static List<StyleItem> GetFeatureLineStyleObjId(string nameToFind)
        {
            return AllSettings.DwgSettings.FeatureLineStyles.Where(f => f.StyleName == nameToFind).ToList();
        }

        public string GetLayerName(AllSettings cmdSettings)
        {
            // A blank layer means the setting set's default feature-line layer is used instead.
            if (String.IsNullOrEmpty(LayerName))
                return cmdSettings.CurrentSettingSet.FeatureLineLayerName;
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            if (AllSettings.DwgSettings.Layers == null)
            {
                AllSettings.DwgSettings.Layers =
                    new System.Collections.ObjectModel.ObservableCollection<LayerItem>(db.GetLayerItems());
            }
            // Exact, case-sensitive match against the cached layer names.
            List<LayerItem> flLayers = AllSettings.DwgSettings.Layers.Where(f => f.LayerName == LayerName).ToList();
            if (flLayers.Count() > 0)
                return flLayers[0].LayerName;
            // When the name is not yet cached, the event is logged and the layer's id is fetched
            // from the database. The new item is then added to the cache so the next call finds it
            // directly.
            Logger.AddErrorMessage("Layer Created", LayerName, "");
            ObjectId layerObjId = db.GetLayerObjId(LayerName);
            var layerItem = new LayerItem() { LayerId = layerObjId, LayerName = LayerName };
            AllSettings.DwgSettings.Layers.Add(layerItem);
            return LayerName;
        }

        /// <summary>
        /// The XML round trip copies only serialized members. UseSiteName and PrevValues come back
        /// at their defaults, which is why FillUseValues runs on the copy.
        /// </summary>
        public FeatureLineSetting CopyTo()
        {
            StringBuilder sb = new StringBuilder();
            var ser = new XmlSerializer(typeof(FeatureLineSetting));
            var settigns = new System.Xml.XmlWriterSettings();
            using (
              System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(sb, settigns))
            {
                ser.Serialize(xmlWriter, this);
                using (var rdr = new System.IO.StringReader(sb.ToString()))
                {
                    var ss = ser.Deserialize(rdr) as FeatureLineSetting;
                    // If deserialization yields no FeatureLineSetting, a default instance is
                    // returned instead of null.
                    if (ss == null) ss = new FeatureLineSetting();
                    ss.FillUseValues();
                    return ss;
                }
            }
        }

        /// <summary>
        /// Each Use flag becomes true exactly when its matching text value is non-empty. For
        /// example, LayerName "Roads" with an empty Query gives UseLayerName true and UseQuery
        /// false.
        /// </summary>
        public void FillUseValues()
        {
            UseSiteName = !String.IsNullOrEmpty(SiteName);
            UseSHPFileNameFormat = !String.IsNullOrEmpty(SHPFileNameFormat);
            UseLayerName = !String.IsNullOrEmpty(LayerName);
            UseStyleName = !String.IsNullOrEmpty(StyleName);
            UseNameFormat = !String.IsNullOrEmpty(NameFormat);
            UseQuery = !String.IsNullOrEmpty(Query);
        }

        [XmlIgnore]
        public FeatureLineSetting PrevValues
        {
            get
            {
                // Returns an empty setting on first access, so callers never receive null unless
                // null was assigned.
                if (_prevValues == null) _prevValues = new FeatureLineSetting();
                return _prevValues;
            }
            set
            {
                _prevValues = value;
            }
        }
    }
}
