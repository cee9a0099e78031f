/*
 * Describes one report column: its header text, width, sort settings, and which point or alignment
 * property feeds its cells. Setting ColumnDataType swaps the list of choosable properties between
 * the point list and the alignment list. It then keeps the current ObjProperty only if it is still
 * of the matching object type, and otherwise picks the first entry. GetKeyPropertyName turns the
 * column's source and property into a lookup key by prefixing a per-source GUID string. Setters
 * raise extra notifications for the derived properties that WPF bindings read. GetCopy clones the
 * column through an XML round trip.
 */
using System.Text;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using C3DReportPointAlignTable.Utilities;
using C3DReportPointAlignTable.Extensions;
using System.Windows;
using System.IO;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// This class contains all the information a single column of the report
    /// needs to display the appropriate row values (strings) for that column.
    /// </summary>
    public class HeaderInformation : BaseViewModel
    {
        
        /// <summary>
        /// These prefixes are prepended to a property name so that the same name from different
        /// sources gives different keys. For example, "Station" on Alignment2 and on Alignment3
        /// yields two separate keys.
        /// </summary>
        [XmlIgnore]
        public const string Align1PropPrefix = "{C1FE06B3-1945-4276-980C-001EF8366686}";
        [XmlIgnore]
        public const string Align2PropPrefix = "{4163BE5E-CE10-4633-B3BA-B53206B4EB1E}";
        [XmlIgnore]
        public const string Align3PropPrefix = "{ED50CF84-F0AE-4D03-969B-59AD0D136813}";
        [XmlIgnore]
        public const string PointUPDPropPrefix = "{ED00C706-BEA3-446C-BF5D-B8CBEB9FE5A3}";
        [XmlIgnore]
        public const string PointPropSetPropPrefix = "{D8513A16-C548-47F7-9364-1C5DD8750C34}";

        private int _columnNumber; //This is used to clarify in the grid the order of the column.
        private string _header;
        private bool _IsWidthAuto;
        private double _width;
        private DataType _columnDataType;
        private ObjectProperty _objProperty;
        private bool? _sortBy;
        private bool _isSortAscending;
        private int _sortPriority;

        /// <summary>
        /// The column / order of this header information
        /// </summary>
        public int ColumnNumber
        {
            get { return _columnNumber; }
            set { _columnNumber = value; NotifyPropertyChanged("ColumnNumber"); }
        }

        /// <summary>
        /// The header name for the column
        /// </summary>
        public string Header
        {
            get { return _header; }
            set { _header = value; NotifyPropertyChanged("Header"); }
        }

        public bool IsWidthAutomatic
        {
            get { return _IsWidthAuto; }
            set 
            { 
                // WidthString and IsWidthEnabled are computed from this flag, so they are notified
                // here as well.
                _IsWidthAuto = value; 
                NotifyPropertyChanged("IsWidthAutomatic");
                NotifyPropertyChanged("WidthString");
                NotifyPropertyChanged("IsWidthEnabled");
            }
        }
  
        public double Width
        {
            get { return _width; }
            set { _width = value; NotifyPropertyChanged("Width"); NotifyPropertyChanged("WidthString"); }
        }

        /// <summary>
        /// Allows specifying a key to lookup the value in one of the key value pair collections
        /// </summary>
        public DataType ColumnDataType
        {
            get 
            {
                return _columnDataType;
            }
            set 
            { 
                // The getter never returns null, because it creates an empty ObjectProperty on
                // demand. The ObjType comparison below therefore decides whether the old property
                // survives.
                var previousObjProperty = this.ObjProperty;
                var tempObjType = ObjectType.Point;
                _columnDataType = value;

                // Any other DataType leaves AvailableProperties unchanged, and tempObjType stays
                // Point.
                switch (_columnDataType)
                {
                    case DataType.Point:
                        this.AvailableProperties = PointsStaOffsetData.PointProperties;
                        tempObjType = ObjectType.Point;
                        break;
                    case DataType.Alignment1:
                    case DataType.Alignment2:
                    case DataType.Alignment3:
                        this.AvailableProperties = PointsStaOffsetData.AlignmentProperties;
                        tempObjType = ObjectType.Alignment;
                        break;
                    default:
                        break;
                }

                // For a Point column the expected type is ObjectType.Point. A previous PropertySet
                // or UDP property is therefore replaced by the first available property.
                if (previousObjProperty != null && tempObjType == previousObjProperty.ObjType)
                {
                    this.ObjProperty = previousObjProperty;
                }
                else if (this.AvailableProperties != null)
                {
                    this.ObjProperty = this.AvailableProperties[0];
                }
     
                NotifyPropertyChanged("ColumnDataType");
                NotifyAvailablePropertiesChanged();
                NotifyPropertyChanged("ObjProperty");
            }
        }
        
        public ObjectProperty ObjProperty
        {
            get 
            {
                if (_objProperty == null)
                {
                    _objProperty = new ObjectProperty();
                }
                return _objProperty; 
            }
            set 
            {
                _objProperty = value;
                NotifyPropertyChanged("ObjProperty");
            }
        }

        public bool? SortBy
        {
            get
            {
                return _sortBy;
            }
            set
            {
                _sortBy = value;

                // Choosing a column for sorting resets it to priority 1 and ascending order.
                // Clearing it sets the priority to -1.
                if (_sortBy.Value)
                {
                    SortPriority = 1;
                    IsSortAscending = true;
                    NotifyPropertyChanged("IsSortAscending");
                    NotifyPropertyChanged("SortMethod");
                }
                else
                {
                    SortPriority = -1;
                }
                NotifyPropertyChanged("SortBy");
                NotifyPropertyChanged("SortVisibility");
            }
        }

        public bool IsSortAscending
        {
            get
            {
                return _isSortAscending;
            }
            set
            {
                _isSortAscending = value;
                NotifyPropertyChanged("IsSortAscending");
            }
        }

        public int SortPriority
        {
            get
            {
                return _sortPriority;
            }
            set
            {
                _sortPriority = value;
                NotifyPropertyChanged("SortPriority");
            }
        }

      
        [XmlIgnore]
        public string WidthString
        {
            get
            {
                if (IsWidthAutomatic) { return "Automatic"; }
                else
                {
                    // For example, a width of 12.5 is shown as "12.50".
                    return Width.ToString("0.00");
                }
            }
            set
            {
                // A null entry sets the width to 10.0. The literal "Automatic", which is what the
                // getter shows in automatic mode, is ignored so that it is not parsed as a number.
                if (value == null)
                {
                    Width = 10.0;
                }
                //nothing to do if the width is automatic.
                else if (value != "Automatic") 
                {
                    Width = value.ToDouble();
                    NotifyPropertyChanged("Width");
                    NotifyPropertyChanged("WidthString");
                }
            }
        }

        /// <summary>
        /// Determines if the width is able to be configured. It is only configurable if width is not automatic.
        /// </summary>
        [XmlIgnore]
        public bool IsWidthEnabled
        {
            get
            {
                return !IsWidthAutomatic;
            }
        }

        [XmlIgnore]
        public Visibility SortVisibility
        {
            get
            {
                if (SortBy.Value == true)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        [XmlIgnore]
        public int SortIndex
        {
            get
            {
                // Maps the sort direction to a two-item selector index: 0 means ascending and 1
                // means descending. In the setter, any value other than 0 selects descending.
                if (IsSortAscending)
                {
                    return 0;
                }
                return 1;
            }
            set
            {
                IsSortAscending = value == 0;
                NotifyPropertyChanged("IsSortAscending");
                NotifyPropertyChanged("SortIndex");
            }
        }

        [XmlIgnore]
        public ObservableCollection<ObjectProperty> AvailableProperties { get; set; }

        public HeaderInformation(ObjectProperty defObjProp)
        {
            // IsWidthAutomatic is set before ColumnDataType, and the ColumnDataType setter fills
            // AvailableProperties. Here the lazily created ObjProperty already has type Point, so
            // it is kept, and the caller's defObjProp then replaces it.
            Header = "New Header";
            IsWidthAutomatic = true;
            ColumnDataType = DataType.Point;
            this.ObjProperty = defObjProp;
            // Setting SortBy to false sets SortPriority to -1, so the final assignment is what
            // leaves the priority at 1.
            SortBy = false;
            IsSortAscending = false;
            SortPriority = 1;
        }

        public HeaderInformation()
        {
            Header = "New Header";
            IsWidthAutomatic = true;
            // ObjProperty is left as the blank default ObjectProperty, because it already matches
            // type Point.
            ColumnDataType = DataType.Point;
            SortBy = false;
            IsSortAscending = false;
            SortPriority = 1;
        }

        public string GetKeyPropertyName()
        {
            var keyPropName = "";

            // For Point columns the prefix depends on where the property comes from: a native
            // point property gets no prefix, while property-set and UDP properties get their own
            // prefix. Alignment columns use only the alignment slot and ignore ObjType. Any case
            // not handled returns an empty string.
            switch (ColumnDataType)
            {
                case DataType.Point:

                    switch (ObjProperty.ObjType)
                    {
                        case ObjectType.Point:
                            keyPropName = ObjProperty.PropertyName;
                            break;
                        case ObjectType.PropertySet:
                            keyPropName = PointPropSetPropPrefix + ObjProperty.PropertyName;
                            break;
                        case ObjectType.UDP:
                            keyPropName = PointUPDPropPrefix + ObjProperty.PropertyName;
                            break;                            
                        default:
                            break;
                    }                    
                    break;
                case DataType.Alignment1:
                    keyPropName = Align1PropPrefix + ObjProperty.PropertyName;
                    break;
                case DataType.Alignment2:
                    keyPropName = Align2PropPrefix + ObjProperty.PropertyName;
                    break;
                case DataType.Alignment3:
                    keyPropName = Align3PropPrefix + ObjProperty.PropertyName;
                    break;
                default:
                    break;
            }

            return keyPropName;
        }

        public HeaderInformation GetCopy()
        {
            // This instance is replaced by the deserialized object below.
            var headerCopy = new HeaderInformation();
            // Only members without XmlIgnore are written, so the copy's AvailableProperties comes
            // from the deserializer running the constructor and setters, not from this instance.
            XmlSerializer serializer = new XmlSerializer(typeof(HeaderInformation));
            var strBldr = new StringBuilder();
            using (TextWriter writer = new StringWriter(strBldr))
            {
                serializer.Serialize(writer, this);
            }

            using (StringReader reader = new StringReader(strBldr.ToString()))
            {
                headerCopy = serializer.Deserialize(reader) as HeaderInformation;
            }

            return headerCopy;
        }

        /// <summary>
        /// Lets callers refresh bindings after replacing or changing the AvailableProperties
        /// collection, which raises no notification by itself.
        /// </summary>
        public void NotifyAvailablePropertiesChanged()
        {
            NotifyPropertyChanged("AvailableProperties");
        }
    }
}
