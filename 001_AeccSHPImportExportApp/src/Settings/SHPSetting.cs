/*
 * Holds one import rule that selects shapefile features and says how to name, layer, style and tag
 * the objects made from them. Most properties raise change notifications for UI binding; the Use*
 * flags are [XmlIgnore], while the values they govern are serialized. Naming runs through
 * GetNextAvailableName. It fills attribute placeholders, then style-name and counter tokens via
 * ReplaceStyleNameAndNextCounter, then appends a number via GetNameWithNumberIncrement, and adds
 * each chosen name to the caller's list so later calls avoid it. The property set choice
 * round-trips through a tree view model: GetPropSetTreeViewModel builds it and
 * SetPropSetInfoFromTreeViewModel reads the checked nodes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Query;

namespace AeccSHPImportExportApp.Settings
{
    public class SHPSetting : BaseViewModel
    {
        /// <summary>
        /// Marker name format. When GetNextAvailableName receives it, in any letter case, the name
        /// comes from the drawing's feature line name format instead.
        /// </summary>
        public const string UseFeatureLineDWGSettings = "{DWGCmdSettings}";
        public const string AddAllProperties = "{AddAllPropertySets}";
        private string _name;
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;

                NotifyPropertyChanged("Name");
            }
        }
        private int _priority;
        public int Priority
        {
            get
            {
                return this._priority;
            }
            set
            {
                this._priority = value;

                NotifyPropertyChanged("Priority");
            }
        }
        private bool _useSHPFileNameFormat;
        [XmlIgnore]
        public bool UseSHPFileNameFormat
        {
            get
            {
                return this._useSHPFileNameFormat;
            }
            set
            {
                this._useSHPFileNameFormat = value;

                NotifyPropertyChanged("UseSHPFileNameFormat");
            }
        }
        private string _shpFileNameFormat;
        public string SHPFileNameFormat
        {
            get
            {
                return this._shpFileNameFormat;
            }
            set
            {
                this._shpFileNameFormat = value;

                NotifyPropertyChanged("SHPFileNameFormat");
            }
        }
        private bool _useLayerName;
        [XmlIgnore]
        public bool UseLayerName
        {
            get
            {
                return this._useLayerName;
            }
            set
            {
                this._useLayerName = value;

                NotifyPropertyChanged("UseLayerName");
            }
        }
        private string _layerName;
        public string LayerName
        {
            get
            {
                return this._layerName;
            }
            set
            {
                this._layerName = value;

                NotifyPropertyChanged("LayerName");
            }
        }
        private bool _useStyleName;
        [XmlIgnore]
        public bool UseStyleName
        {
            get
            {
                return this._useStyleName;
            }
            set
            {
                this._useStyleName = value;

                NotifyPropertyChanged("UseStyleName");
            }
        }
        private string _styleName;
        public string StyleName
        {
            get
            {
                return this._styleName;
            }
            set
            {
                this._styleName = value;

                NotifyPropertyChanged("StyleName");
            }
        }
        private bool _useNameFormat;
        [XmlIgnore]
        public bool UseNameFormat
        {
            get
            {
                return this._useNameFormat;
            }
            set
            {
                this._useNameFormat = value;

                NotifyPropertyChanged("UseNameFormat");
            }
        }
        private string _nameFormat;
        public string NameFormat
        {
            get
            {
                return this._nameFormat;
            }
            set
            {
                this._nameFormat = value;

                NotifyPropertyChanged("NameFormat");
            }
        }
        private bool _useQuery;
        [XmlIgnore]
        public bool UseQuery
        {
            get
            {
                return this._useQuery;
            }
            set
            {
                this._useQuery = value;

                NotifyPropertyChanged("UseQuery");
            }
        }
        private string _query;
        public string Query
        {
            get
            {
                return this._query;
            }
            set
            {
                this._query = value;
                this._shpQuery = null;

                NotifyPropertyChanged("Query");
            }
        }
        /// <summary>
        /// Cache for SHPQuery, built from Query by QueryItemHolder.
        /// </summary>
        private string _shpQuery;
        [XmlIgnore]
        public string SHPQuery
        {
            get
            {
                // The translated query is built once and cached while it is non-empty; setting
                // Query clears the cache.
                if (string.IsNullOrEmpty(this._shpQuery))
                {
                    QueryItemHolder qih = new QueryItemHolder(this.Query, null);
                    this._shpQuery = qih.GetSHPQuery();
                }

                return this._shpQuery;
            }
        }
        private List<PropertySetInformation> _propSetInfo;
        /// <summary>
        /// Selected property sets, each with the property names to copy. A "*" among the names
        /// means every property of the set, as GetPropSetTreeViewModel reads it.
        /// </summary>
        public List<PropertySetInformation> PropSetInfo
        {
            get
            {
                return this._propSetInfo;
            }
            set
            {
                this._propSetInfo = value;

                NotifyPropertyChanged("PropSetInfo");
                NotifyPropertyChanged("PropSetsStr");
            }
        }
        /// <summary>
        /// Comma-joined names of the selected property sets for display, e.g. "A,B". It is empty
        /// when PropSetInfo is null, and the PropSetInfo setter raises a notification for it as
        /// well.
        /// </summary>
        [XmlIgnore]
        public string PropSetsStr
        {
            get
            {
                if (this.PropSetInfo == null)
                    return "";

                return String.Join(",", this.PropSetInfo.Select(s => s.PropertySetName).ToArray());
            }
        }

        [XmlIgnore]
        public List<int> IdsFound { get; set; }
        [XmlIgnore]
        public string IdName { get; set; }

        /// <summary>
        /// The lists start empty so callers can add to them without null checks. XmlSerializer also
        /// needs this parameterless constructor.
        /// </summary>
        public SHPSetting()
            : base(null)
        {
            this.PropSetInfo = new List<PropertySetInformation>();
            this.IdsFound = new List<int>();
        }

        /// <summary>
        /// True when any feature attribute named idName holds a value whose integer form is in ids.
        /// Values go through GetAttributeValueAsInt, so a missing value is compared as -1 and
        /// non-numeric text as 0. An empty idName always gives false.
        /// </summary>
        public bool MeetsRequirements(List<SHPAttribute> featureAttributes, string idName, List<int> ids)
        {
            if (string.IsNullOrEmpty(idName))
                return false;

            int idCount = featureAttributes.Where(a => a.AttributeName == idName && ids.Contains(a.GetAttributeValueAsInt())).ToList().Count;

            if (idCount > 0)
                return true;
            
            return false;
        }

        /// <summary>
        /// Fills in one style-name token, then resolves a counter token. Only the first token form
        /// found is replaced, checked in this order: as stored, upper case, lower case, title case,
        /// then the two plain forms. With a counter, the lowest number from 1 up whose result is
        /// not in featureLineNames is used: if the names made with 1 and 2 are taken, the result
        /// uses 3. Without a counter the format is returned as it is, even if that name is taken.
        /// </summary>
        public string ReplaceStyleNameAndNextCounter(List<string> featureLineNames, string nameFormatToUse)
        {
            if (string.IsNullOrEmpty(nameFormatToUse) || featureLineNames == null)
                return "";

            if (nameFormatToUse.Contains(Properties.Resources.Style_NameCP))
            {
                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_NameCP, this.StyleName);
            }
            else if (nameFormatToUse.Contains(Properties.Resources.Style_NameCU))
            {
                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_NameCU, this.StyleName.ToUpper());
            }
            else if (nameFormatToUse.Contains(Properties.Resources.Style_NameCL))
            {
                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_NameCL, this.StyleName.ToLower());
            }
            else if (nameFormatToUse.Contains(Properties.Resources.Style_NameCT))
            {
                // A fixed en-US culture keeps title casing the same on every machine, whatever its
                // current culture.
                TextInfo ti = new CultureInfo("en-US", false).TextInfo;

                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_NameCT, ti.ToTitleCase(this.StyleName));
            }
            else if (nameFormatToUse.Contains(Properties.Resources.Style_Name_))
            {
                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_Name_, this.StyleName);
            }
            else if (nameFormatToUse.Contains(Properties.Resources.Style_Name))
            {
                nameFormatToUse = nameFormatToUse.Replace(Properties.Resources.Style_Name, this.StyleName);  
            }

            // An empty or null result means the format has no counter token, so no numbering
            // happens here.
            string counterString = nameFormatToUse.GetNextCounterString();
            if (!string.IsNullOrEmpty(counterString))
            {
                int firstCounter = 1;

                string retFLName = nameFormatToUse.Replace(counterString, firstCounter.ToString());
                if (!featureLineNames.Contains(retFLName))
                    return retFLName;

                // If the token is missing from the format, it is appended so that each pass of the
                // loop below produces a different candidate.
                if (!nameFormatToUse.Contains(counterString))
                {
                    //Add on to the end
                    nameFormatToUse = nameFormatToUse + counterString;
                }

                while (featureLineNames.Contains(retFLName))
                {
                    firstCounter++;
                    retFLName = nameFormatToUse.Replace(counterString, firstCounter.ToString());
                }

                return retFLName;
            }
            else
            {
                return nameFormatToUse;
            }
        }

        /// <summary>
        /// Entry point for naming one new object. A format with no "{" skips attribute replacement
        /// and goes straight to style and counter handling; other formats first have their
        /// attribute placeholders filled from flAttributes. On every path, a name already in
        /// existingNames gets a number appended, and the chosen name is added to existingNames, so
        /// reusing one list across a batch keeps the names distinct. An empty format returns an
        /// empty string and adds nothing.
        /// </summary>
        public string GetNextAvailableName(List<string> existingNames, List<SHPAttribute> flAttributes, string nameFrmt)
        {
            if (string.IsNullOrEmpty(nameFrmt))
                return "";

            //If it contains the UseFeatureLineDWGSettings, we want to use the style from the attributes but modify the name to use the defined DWG format.
            
            if(nameFrmt.ToLower() == SHPSetting.UseFeatureLineDWGSettings.ToLower())
            {
                return this.GetDWGDefaultFeatureLineNameFormat(existingNames);
            }

            if (!nameFrmt.Contains("{"))
            {
                string usableName = this.ReplaceStyleNameAndNextCounter(existingNames, nameFrmt);
                if (!existingNames.Contains(usableName))
                {
                    existingNames.Add(usableName);
                    return usableName;
                }
                else
                {
                    return GetNameWithNumberIncrement(existingNames, usableName);
                }
            }

            string nameFormatToUse = nameFrmt;

            nameFormatToUse = StringExtensions.ReplaceAttributes(nameFormatToUse, flAttributes);

            nameFormatToUse = this.ReplaceStyleNameAndNextCounter(existingNames, nameFormatToUse);

            if (!existingNames.Contains(nameFormatToUse))
            {
                existingNames.Add(nameFormatToUse);
                return nameFormatToUse;
            }
            else
            {
                return GetNameWithNumberIncrement(existingNames, nameFormatToUse);
            }
        }

        /// <summary>
        /// Same steps as the plain-format path, but starting from the feature line name format in
        /// Civil3DCmdSettings.
        /// </summary>
        private string GetDWGDefaultFeatureLineNameFormat(List<string> featureLineNames)
        {
            string nameFormatToUse = Civil3DCmdSettings.CreateFeatureLinesNameFormat;

            nameFormatToUse = this.ReplaceStyleNameAndNextCounter(featureLineNames, nameFormatToUse);

            if (!featureLineNames.Contains(nameFormatToUse))
            {
                featureLineNames.Add(nameFormatToUse);
                return nameFormatToUse;
            }
            else
            {
                return GetNameWithNumberIncrement(featureLineNames, nameFormatToUse);
            }
        }

        /// <summary>
        /// Appends the smallest number from 1 up that gives an unused name and records that name in
        /// existingNames. For example, base "Lot" with "Lot1" and "Lot2" already taken gives
        /// "Lot3".
        /// </summary>
        private static string GetNameWithNumberIncrement(List<string> existingNames, string nameFormatToUse)
        {
            int nextAvailDefNum = 1;
            string flName = nameFormatToUse + (nextAvailDefNum.ToString("0"));

            while (existingNames.Contains(flName))
            {
                flName = nameFormatToUse + (nextAvailDefNum.ToString("0"));

                nextAvailDefNum++;
            }

            existingNames.Add(flName);

            return flName;
        }

        /// <summary>
        /// Builds the check-box tree with one node per property set defined in the drawing. A
        /// property is checked when the saved selection lists it or lists "*". Saved sets the
        /// drawing does not define are appended afterwards, fully checked, so they stay in the
        /// selection. ToDictionary throws ArgumentException if two saved sets share a name.
        /// </summary>
        public PropertySetInfoTreeViewModel GetPropSetTreeViewModel(PropertySetDWGInfo propSetDwgInfo)
        {
            PropertySetInfoTreeViewModel retval = new PropertySetInfoTreeViewModel();

            Dictionary<string, PropertySetInformation> existingPropertySetCopy = PropSetInfo.ToDictionary(x => x.PropertySetName);

            foreach (PropertySetDwgDefinitionInfo propSetInfo in propSetDwgInfo.PropSetInfo)
            {
                PropertySetInfoTreeView ptv = new PropertySetInfoTreeView();
                ptv.AttName = propSetInfo.Name;

                List<string> propsUsed = new List<string>();

                PropertySetInformation existingUsedPropSet;
                if (existingPropertySetCopy.ContainsKey(propSetInfo.Name) && existingPropertySetCopy.TryGetValue(propSetInfo.Name, out existingUsedPropSet))
                {
                    propsUsed = existingUsedPropSet.AttributeNames;
                    // Removing each matched set leaves only the sets missing from the drawing for
                    // the second loop.
                    existingPropertySetCopy.Remove(existingUsedPropSet.PropertySetName);
                }

                foreach (PropertyDwgDefinitionInfo attInfo in propSetInfo.Definitions)
                {
                    PropertySetAttInfoTreeView attView = new PropertySetAttInfoTreeView();
                    attView.Parent = ptv;
                    attView.UseName = propsUsed.Contains("*") || 
                        propsUsed.Contains(attInfo.Name);
                    attView.AttName = attInfo.Name;
                    ptv.PropSetNames.Add(attView);
                }
                // Called only after all of the set's property nodes have been added, so it sees
                // the complete list.
                ptv.UpdateIsChecked();

                retval.PropSetInfo.Add(ptv);
            }

            foreach( KeyValuePair<string, PropertySetInformation> psNotFound in existingPropertySetCopy)
            {
                PropertySetInfoTreeView ptv = new PropertySetInfoTreeView();
                ptv.AttName = psNotFound.Key;
                ptv.UseName = true;

                foreach (string psiNotFound in psNotFound.Value.AttributeNames)
                {
                    PropertySetAttInfoTreeView attView = new PropertySetAttInfoTreeView();
                    attView.Parent = ptv;
                    attView.AttName = psiNotFound;
                    ptv.PropSetNames.Add(attView);
                    attView.UseName = true;
                }

                retval.PropSetInfo.Add(ptv);
            }

            return retval;
        }

        /// <summary>
        /// Replaces the selection with the checked sets, each listing only its checked property
        /// names. An unchecked set is dropped even if some of its properties are checked.
        /// </summary>
        public void SetPropSetInfoFromTreeViewModel(PropertySetInfoTreeViewModel propSetTVM)
        {
            this.PropSetInfo = new List<PropertySetInformation>();
            foreach (PropertySetInfoTreeView info in propSetTVM.PropSetInfo)
            { 
                if(info.UseName)
                {
                    PropertySetInformation newInfo = new PropertySetInformation();
                    newInfo.PropertySetName = info.AttName;
                    foreach (PropertySetAttInfoTreeView attInfo in info.PropSetNames)
                    {
                        if (attInfo.UseName)
                        { 
                            newInfo.AttributeNames.Add(attInfo.AttName);
                        }
                    }
                    this.PropSetInfo.Add(newInfo);
                }
            }
            // The setter call above raised its notification while the new list was still empty, so
            // PropSetsStr is notified again now that it is filled.
            NotifyPropertyChanged("PropSetsStr");
        }

        public override string ToString()
        {
            return this.SHPFileNameFormat;
        }
    }
}
