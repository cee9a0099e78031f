/*
 * Maps one block attribute to data for a point. Value either names a key in the point's
 * ExpandoObject or, when UseEnteredValue is set, is itself the text to use. TryGetDouble and
 * TryGetString turn that into a number or text and return false when nothing usable is found. Most
 * properties raise change notification through SetProperty, and the parent is handed to
 * BaseViewModel.
 */
using System.Dynamic;
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Extensions;

namespace AeccSHPImportExportApp.Settings
{
    public class DynamicBlockMapping : BaseViewModel
    {
        private string _attributeName; // Block's dynamic attribute name to assign to block.
        public string AttributeName
        {
            get { return _attributeName; }
            set { SetProperty(ref _attributeName, value); }
        }
        
        private string _description;
        public string Description
        {
            get { return _description;}
            set { SetProperty(ref _description, value); }
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get { return _isReadOnly;}
            set { SetProperty(ref _isReadOnly, value); }
        }
        
        private bool _useEnteredValue;
        public bool UseEnteredValue
        {
            get { return _useEnteredValue;}
            set { SetProperty(ref _useEnteredValue, value); }
        }
        
        private Autodesk.AutoCAD.DatabaseServices.DynamicBlockReferencePropertyUnitsType _unitsType;
        public Autodesk.AutoCAD.DatabaseServices.DynamicBlockReferencePropertyUnitsType UnitsType
        {
            get { return _unitsType;}
            set { SetProperty(ref _unitsType, value); }
        }
        
        /// <summary>
        /// Holds an object rather than a string, so the XmlInclude on DynamicBlockMappings lets a
        /// Point3d stored here be serialized.
        /// </summary>
        private object _value;
        public object Value
        {
            get { return _value;}
            set { SetProperty(ref _value, value); }
        }
        
        private DynamicSettingType _dynSettingType;
        public DynamicSettingType DynSettingType
        {
            get { return _dynSettingType; }
            set { SetProperty(ref _dynSettingType, value); }
        }
        /// <summary>
        /// A plain auto-property, so unlike the other members it raises no change notification.
        /// </summary>
        public DwgDataType PropertyTypeCode { get; set; }
        
        public DynamicBlockMapping(DynamicBlockMappings parent) : base(parent)
        {
        }

        public DynamicBlockMapping() : base(null)
        {
        }

        // Try to get number for Block attribute
        public bool TryGetDouble(ExpandoObject ptInfo, out double dblValue)
        {
            // Value always acts as a key here, even when UseEnteredValue is set. For example,
            // Value "ELEV" with ELEV = 12 in ptInfo gives 12.0. A null Value or a missing key
            // falls through to NaN.
            if (Value != null && ptInfo.TryGetValue(Value.ToString(), out var obj))
            {
                return TryGetDoubleFromValue(obj, out dblValue);
            }

            // NaN is only a placeholder, so callers must check the returned bool.
            dblValue = double.NaN;
            return false;
        }

        /// <summary>
        /// Try to get number for Block attribute
        /// </summary>
        private static bool TryGetDoubleFromValue(object value, out double dblValue)
        {
            if (value == null)
            {
                dblValue = double.NaN;
                return false;
            }

            if (value is double)
            {
                dblValue = (double)value;
                return true;
            }

            // Any non-double, for example an int or text, goes through a string conversion; text
            // that does not parse as a number returns false.
            return double.TryParse(value.ToString(), out dblValue);
        }

        // Try to get text for Block attribute
        public bool TryGetString(ExpandoObject ptInfo, out string strValue)
        {
            // A null Value returns false even when UseEnteredValue is set.
            if (Value == null)
            {
                strValue = "";
                return false;
            }

            // With UseEnteredValue, Value "MH" returns "MH" without any lookup.
            if (UseEnteredValue) //Specific value
            {
                strValue = Value.ToString();
                return true;
            }

            // A key that is present but holds null counts as missing and gives an empty string.
            if (ptInfo.TryGetValue(Value.ToString(), out var obj) && obj != null)
            {
                strValue = obj.ToString();
                return true;
            }

            strValue = "";
            return false;
        }
    }
}
