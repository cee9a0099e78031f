/*
 * Describes one shapefile attribute: its name, FDO data type, a value read from a feature and an
 * optional match criterion. The FDO type is translated two ways: into a property set data type for
 * AEC property data, and into a CLR type that is computed once and cached in _propType.
 * GetMeetsRequirement compares a feature's value with this attribute's criterion as trimmed text
 * and records the outcome in MeetsRequirement. Helpers read the value as an integer or as a yes/no
 * flag, and GetDataTypeByObjectValue goes the other way, from a runtime value to an FDO type.
 */
using System;
using OSGeo.FDO.Schema;
using Schema = OSGeo.FDO.Schema;
using System.Xml.Serialization;


namespace AeccSHPImportExportApp.Settings
{
    public class SHPAttribute : BaseViewModel
    {
        /// <summary>
        /// Backing store for PropType. Null means it has not been computed yet, so the next read
        /// derives it from DataType.
        /// </summary>
        private System.Type _propType;
        public string AttributeName { get; set; }
        public Object AttributeCriteria { get; set; }
        public DataType DataType { get; set; }
        public Autodesk.Aec.PropertyData.DataType PropDataType { get; set; }
        /// <summary>
        /// Like the other [XmlIgnore] members, this is left out of XML serialization, so it is not
        /// kept in saved settings.
        /// </summary>
        [XmlIgnore]
        public bool IsIdentity { get; set; }

        /// <summary>
        /// Maps the FDO type to a property set type by family. Boolean and Byte become TrueFalse,
        /// and the integer types become Integer. Decimal, Double and Single become Real. BLOB,
        /// CLOB, DateTime, String and any other type fall back to Text.
        /// </summary>
        [XmlIgnore]
        public Autodesk.Aec.PropertyData.DataType PropSetDataType
        {
            get
            {
                Autodesk.Aec.PropertyData.DataType retval = Autodesk.Aec.PropertyData.DataType.Text;

                switch(this.DataType)
                {
                    case Schema.DataType.DataType_BLOB:
                        retval = Autodesk.Aec.PropertyData.DataType.Text;
                        break;
                    case Schema.DataType.DataType_Boolean:
                        retval = Autodesk.Aec.PropertyData.DataType.TrueFalse;
                        break;
                    case Schema.DataType.DataType_Byte:
                        retval = Autodesk.Aec.PropertyData.DataType.TrueFalse;
                        break;
                    case Schema.DataType.DataType_CLOB:
                        retval = Autodesk.Aec.PropertyData.DataType.Text;
                        break;
                    case Schema.DataType.DataType_DateTime:
                        retval = Autodesk.Aec.PropertyData.DataType.Text;
                        break;
                    case Schema.DataType.DataType_Decimal:
                        retval = Autodesk.Aec.PropertyData.DataType.Real;
                        break;
                    case Schema.DataType.DataType_Double:
                        retval = Autodesk.Aec.PropertyData.DataType.Real;
                        break;
                    case Schema.DataType.DataType_Int16:
                        retval = Autodesk.Aec.PropertyData.DataType.Integer;
                        break;
                    case Schema.DataType.DataType_Int32:
                        retval = Autodesk.Aec.PropertyData.DataType.Integer;
                        break;
                    case Schema.DataType.DataType_Int64:
                        retval = Autodesk.Aec.PropertyData.DataType.Integer;
                        break;
                    case Schema.DataType.DataType_Single:
                        retval = Autodesk.Aec.PropertyData.DataType.Real;
                        break;
                    case Schema.DataType.DataType_String:
                        retval = Autodesk.Aec.PropertyData.DataType.Text;
                        break;
                    default:
                        retval = Autodesk.Aec.PropertyData.DataType.Text;
                        break;
                }

                return retval;
            }
        }

        /// <summary>
        /// Lazily maps DataType to the matching CLR type, e.g. DataType_Int16 gives short and
        /// DataType_CLOB gives object. The result is cached on first read, so changing DataType
        /// afterwards does not change it. Assigning PropType replaces the cache, and assigning null
        /// makes the next read recompute it.
        /// </summary>
        [XmlIgnore]
        public System.Type PropType
        {
            get
            {
                if (_propType == null)
                {
                    System.Type retval = typeof(object);

                    switch (this.DataType)
                    {
                        case Schema.DataType.DataType_BLOB:
                            retval = typeof(object);
                            break;
                        case Schema.DataType.DataType_Boolean:
                            retval = typeof(bool);
                            break;
                        case Schema.DataType.DataType_Byte:
                            retval = typeof(byte);
                            break;
                        case Schema.DataType.DataType_CLOB:
                            retval = typeof(object);
                            break;
                        case Schema.DataType.DataType_DateTime:
                            retval = typeof(DateTime);
                            break;
                        case Schema.DataType.DataType_Decimal:
                            retval = typeof(decimal);
                            break;
                        case Schema.DataType.DataType_Double:
                            retval = typeof(double);
                            break;
                        case Schema.DataType.DataType_Int16:
                            retval = typeof(short);
                            break;
                        case Schema.DataType.DataType_Int32:
                            retval = typeof(int);
                            break;
                        case Schema.DataType.DataType_Int64:
                            retval = typeof(long);
                            break;
                        case Schema.DataType.DataType_Single:
                            retval = typeof(float);
                            break;
                        case Schema.DataType.DataType_String:
                            retval = typeof(string);
                            break;
                        default:
                            retval = typeof(object);
                            break;
                    }
                    this._propType = retval;
                }

                return this._propType;
            }
            set
            {
                this._propType = value;
            }
        }
        public object AttributeValue { get; set; }
        /// <summary>
        /// Returns -1 when there is no value at all. Otherwise int.TryParse decides: "12" gives 12,
        /// but "abc" or "3.5" give 0, because TryParse sets its out value to 0 when it fails.
        /// </summary>
        public int GetAttributeValueAsInt()
        {
            int retval = -1;

            if (this.AttributeValue == null)
                return retval;

            int.TryParse(this.AttributeValue.ToString(), out retval);

            return retval;
        }

        [XmlIgnore]
        public bool MeetsRequirement { get; set; }
        /// <summary>
        /// Called on a criterion attribute, passing the matching attribute read from a feature. It
        /// matches only when both the criterion and the feature value are present and their trimmed
        /// text is equal, so " A " matches criterion "A" but "a" does not. Any exception is logged
        /// under this attribute's name and yields false.
        /// </summary>
        public bool GetMeetsRequirement(SHPAttribute attDataFromFeature)
        {
            // Reset first so that every early return and the catch path report false rather than a
            // result left from an earlier call.
            this.MeetsRequirement = false;

            try
            {
                if (attDataFromFeature == null)
                    return this.MeetsRequirement;

                if (this.AttributeCriteria == null)
                    return this.MeetsRequirement;

                if (attDataFromFeature.AttributeValue == null)
                    return this.MeetsRequirement;

                string attData = attDataFromFeature.AttributeValue.ToString().Trim();

                this.MeetsRequirement = (attData == this.AttributeCriteria.ToString().Trim());

                return this.MeetsRequirement;
            }
            catch(Exception ex)
            {
                Logger.AddErrorMessage("Checking Requirements", ex.Message, this.AttributeName);
            }

            return this.MeetsRequirement;
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild instances from saved
        /// settings.
        /// </summary>
        public SHPAttribute()
            : base(null)
        {
        }

        public override string ToString()
        {
            return this.AttributeName;
        }

        /// <summary>
        /// Treats the value as a flag. After trimming and upper-casing, "1", "TRUE" and "YES" are
        /// true, so " yes" is true, while "Y", "0" and a null value are false.
        /// </summary>
        public bool IsAttributeTrue()
        {
            if (this.AttributeValue == null)
                return false;

            switch(this.AttributeValue.ToString().Trim().ToUpper())
            {
                case "1": return true;
                case "TRUE": return true;
                case "YES": return true;
                default: return false;
            }
        }

        /// <summary>
        /// Infers the FDO type from the runtime type of a value, e.g. 5 (int) gives DataType_Int32
        /// and 5L gives DataType_Int64. Null and unlisted types such as sbyte, uint or char fall
        /// through to DataType_BLOB.
        /// </summary>
        public static DataType GetDataTypeByObjectValue(object objValue)
        {
            if (objValue is string)
                return Schema.DataType.DataType_String;
            if (objValue is bool)
                return Schema.DataType.DataType_Boolean;
            if (objValue is byte)
                return Schema.DataType.DataType_Byte;
            if (objValue is DateTime)
                return Schema.DataType.DataType_DateTime;
            if (objValue is decimal)
                return Schema.DataType.DataType_Decimal;
            if (objValue is double)
                return Schema.DataType.DataType_Double;
            if (objValue is short)
                return Schema.DataType.DataType_Int16;
            if (objValue is int)
                return Schema.DataType.DataType_Int32;
            if (objValue is long)
                return Schema.DataType.DataType_Int64;
            if (objValue is float)
                return Schema.DataType.DataType_Single;
            return Schema.DataType.DataType_BLOB;
        }
    }
}
