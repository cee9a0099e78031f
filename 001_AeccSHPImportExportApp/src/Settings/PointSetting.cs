/*
 * Holds one cogo-point import rule and keeps it bindable: each setter stores its value and raises
 * a change notification. Only the values without XmlIgnore are saved, so after loading,
 * FillUseValues must run to turn each non-empty saved string back into its checked Use flag.
 * PrevValues keeps the values of an unchecked column in a second PointSetting made on first use.
 * CopyTo clones a rule through an XML round trip, then rebuilds the Use flags and sets the parent
 * links of the copy and its dynamic block settings.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// One cogo-point rule for shapefile import: on top of the common rule it chooses the
    /// description key, label style, raw description and point number templates, whether a
    /// plain point or a dynamic block is made, and whether the elevation is zeroed. The Use*
    /// flags are not serialized and are rebuilt from the saved strings by FillUseValues.
    /// </summary>
    public class PointSetting : SHPSetting
    {
        private string _descriptionKeySetName;
        private string _descriptionKeyName;
        private string _labelStyleName;
        private string _rawDescriptionFormat;
        private string _pointNumberFormat;
        private bool _useDescKeySetName;
        private bool _useDescKeyName;
        private bool _useLabelStyleName;
        private bool _useRawDescriptionFormat;
        private bool _shouldCreateAcadPoint;
        private bool _shouldCreateDynamicBlock;
        private bool _isZeroElevation;
        private string _zeroElevationAttribute;
        private DynamicBlockSettings _dynBlockSettings;
        /// <summary>
        /// Left null until PrevValues is first read; the getter then creates it, so callers never
        /// see null through the property.
        /// </summary>
        private PointSetting _prevValues;

        public PointSetting()
        {
            // Every new rule starts at priority 1, including the empty ones PrevValues creates and
            // the fallback in CopyTo.
            Priority = 1;
        }

        public string DescriptionKeySetName
        {
            get { return _descriptionKeySetName; }
            // These setters raise the notification on every assignment, with no check for an equal
            // value.
            set { _descriptionKeySetName = value; NotifyPropertyChanged("DescriptionKeySetName"); }
        }

        public string DescriptionKeyName
        {
            get { return _descriptionKeyName; }
            set { _descriptionKeyName = value; NotifyPropertyChanged("DescriptionKeyName"); }
        }

        public string LabelStyleName
        {
            get { return _labelStyleName; }
            set { _labelStyleName = value; NotifyPropertyChanged("LabelStyleName"); }
        }

        public string RawDescriptionFormat
        {
            get { return _rawDescriptionFormat; }
            set { _rawDescriptionFormat = value; NotifyPropertyChanged("RawDescriptionFormat"); }
        }

        public string PointNumberFormat
        {
            get { return _pointNumberFormat; }
            set { _pointNumberFormat = value; NotifyPropertyChanged("PointNumberFormat"); }
        }

        /// <summary>
        /// Not saved: after deserializing, this flag and the three below are false until
        /// FillUseValues rebuilds them.
        /// </summary>
        [XmlIgnore]
        public bool UseDescKeySetName
        {
            get { return _useDescKeySetName; }
            set { _useDescKeySetName = value; NotifyPropertyChanged("UseDescKeySetName"); }
        }

        [XmlIgnore]
        public bool UseDescKeyName
        {
            get { return _useDescKeyName; }
            set { _useDescKeyName = value; NotifyPropertyChanged("UseDescKeyName"); }
        }

        [XmlIgnore]
        public bool UseLabelStyleName
        {
            get { return _useLabelStyleName; }
            set { _useLabelStyleName = value; NotifyPropertyChanged("UseLabelStyleName"); }
        }

        [XmlIgnore]
        public bool UseRawDescriptionFormat
        {
            get { return _useRawDescriptionFormat; }
            set { _useRawDescriptionFormat = value; NotifyPropertyChanged("UseRawDescriptionFormat"); }
        }

        public bool ShouldCreateAcadPoint
        {
            get { return _shouldCreateAcadPoint; }
            set { _shouldCreateAcadPoint = value; NotifyPropertyChanged("ShouldCreateAcadPoint"); }
        }

        public bool ShouldCreateDynamicBlock
        {
            get { return _shouldCreateDynamicBlock; }
            set { _shouldCreateDynamicBlock = value; NotifyPropertyChanged("ShouldCreateDynamicBlock"); }
        }

        public bool IsZeroElevation
        {
            get { return _isZeroElevation; }
            set { _isZeroElevation = value; NotifyPropertyChanged("IsZeroElevation"); }
        }

        /// <summary>
        /// The attribute that says whether a point's elevation is zeroed; "*" or empty zeroes every
        /// point.
        /// </summary>
        public string ZeroElevationAttribute
        {
            get { return _zeroElevationAttribute; }
            set { _zeroElevationAttribute = value; NotifyPropertyChanged("ZeroElevationAttribute"); }
        }

        public DynamicBlockSettings DynBlockSettings
        {
            get { return _dynBlockSettings; }
            set { _dynBlockSettings = value; NotifyPropertyChanged("DynBlockSettings"); }
        }

        /// <summary>
        /// The values an unchecked column had, so checking it again restores them.
        /// </summary>
        [XmlIgnore]
        public PointSetting PrevValues
        {
            get
            {
                if (_prevValues == null) _prevValues = new PointSetting();
                return _prevValues;
            }
            set { _prevValues = value; }
        }

        /// <summary>
        /// A flag is set exactly when its string is non-empty, so a checked column with an empty
        /// value comes back unchecked: LayerName "Points" gives UseLayerName true, while LayerName
        /// "" or null gives false.
        /// </summary>
        public void FillUseValues()
        {
            // The first five flags and their strings come from SHPSetting; the last four belong to
            // this class.
            UseSHPFileNameFormat = !String.IsNullOrEmpty(SHPFileNameFormat);
            UseLayerName = !String.IsNullOrEmpty(LayerName);
            UseStyleName = !String.IsNullOrEmpty(StyleName);
            UseNameFormat = !String.IsNullOrEmpty(NameFormat);
            UseQuery = !String.IsNullOrEmpty(Query);
            UseDescKeySetName = !String.IsNullOrEmpty(DescriptionKeySetName);
            UseDescKeyName = !String.IsNullOrEmpty(DescriptionKeyName);
            UseLabelStyleName = !String.IsNullOrEmpty(LabelStyleName);
            UseRawDescriptionFormat = !String.IsNullOrEmpty(RawDescriptionFormat);
        }

        /// <summary>
        /// Deep copy by an XML round trip, with the Use* flags rebuilt and the parent links of the
        /// dynamic block settings restored.
        /// </summary>
        public PointSetting CopyTo()
        {
            var sb = new StringBuilder();
            var ser = new XmlSerializer(typeof(PointSetting));
            // The using block disposes the writer before sb is read, so all of the XML has been
            // flushed into the builder.
            using (var xmlWriter = System.Xml.XmlWriter.Create(sb))
            {
                ser.Serialize(xmlWriter, this);
            }
            using (var rdr = new System.IO.StringReader(sb.ToString()))
            {
                // If the result is not a PointSetting, a new default rule is returned instead of
                // null.
                var ss = ser.Deserialize(rdr) as PointSetting ?? new PointSetting();
                // PrevValues is not serialized, so the copy starts with an empty one on first
                // read; the Use flags are derived from the copied strings.
                ss.FillUseValues();
                // The copy gets the same parent as the original.
                ss._parent = _parent;
                if (ss.DynBlockSettings != null)
                {
                    // The copied block settings and each of their items are linked up to the
                    // copied objects, so walking up from an item reaches this copy.
                    ss.DynBlockSettings._parent = ss;
                    foreach (var itm in ss.DynBlockSettings.DynBlockSettings)
                    {
                        itm._parent = ss.DynBlockSettings;
                    }
                }
                return ss;
            }
        }
    }
}
