/*
 * Plain data holders that mirror AEC property set definitions, property definitions and list
 * definitions so they can be carried outside the drawing and rebuilt. The extension method copies
 * each definition of a PropertyDefinitionCollection into a PropertyDwgDefinitionInfo.
 * SetPropertyDefinitionInfo and AssignDataToPropertySetDefinition copy such records back into AEC
 * objects, and GetListDefinition builds a list definition from a ListDefinitionInfo.
 * PropertySetInformation pairs a property set name with attribute names and defines equality and
 * hashing over them.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Windows.Controls;
using Autodesk.Aec.Modeling.DatabaseServices;
using AeccSHPImportExportApp.Extensions;
using System.Collections.Specialized;
using System.Windows.Media.Converters;
using AeccSHPImportExportApp.Utilities;
using Autodesk.Aec.PropertyData;
using System.Diagnostics;


namespace AeccSHPImportExportApp.PropertySets
{
    /// <summary>
    /// Holds the members shared by the record types below; each copy method uses only some of them.
    /// </summary>
    public class DictionaryRecordInfo
    {
        public string AlternateName 
        { 
            get; 
            set; 
        }

        public AutomaticSpaceBoundary AutomaticallyBoundSpaces
        {
            get;
            set;
        }

        public List<ClassificationInfo> Classifications 
        { 
            get; 
            set; 
        }

        public List<PropertyDwgDefinitionInfo> Definitions 
        {
            get; 
            set; 
        }

        public bool IsLocked 
        {
            get;
            set;
        }

        public string Keynote 
        { 
            get; 
            set; 
        }

        public string KeynoteValue 
        {
            get; 
            set; 
        }

        public string LocalizedName 
        {
            get; 
            set; 
        }

        public string Name
        {
            get; 
            set; 
        }
    }

    public class ListDefinitionInfo : DictionaryRecordInfo
    {
        public bool AllowToVary
        {
            get; 
            set; 
        }

        public bool AppliesToAll
        {
            get; 
            set; 
        }

        public StringCollection AppliesToFilter
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a ListDefinition for the active document's database and applies the standard and
        /// database defaults before copying the values held here. Name, Classifications,
        /// Definitions, KeynoteValue and LocalizedName are not copied. An active document is
        /// required.
        /// </summary>
        public ListDefinition GetListDefinition()
        {
            Autodesk.AutoCAD.DatabaseServices.Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            ListDefinition ld = new ListDefinition();
            ld.SetToStandard(db);
            ld.SubSetDatabaseDefaults(db);

            ld.AllowToVary = this.AllowToVary;
            ld.AppliesToAll = this.AppliesToAll;
            ld.AppliesToFilter = this.AppliesToFilter;

            ld.AutomaticallyBoundSpaces = this.AutomaticallyBoundSpaces;
            ld.AlternateName = this.AlternateName;            
            ld.AutomaticallyBoundSpaces = this.AutomaticallyBoundSpaces;
            ld.IsLocked = this.IsLocked;
            ld.Keynote = this.Keynote;
            return ld;
        }

    }

    public class ClassificationInfo : DictionaryRecordInfo
    {
    }

    public static class PropertyDefinitionCollectionExtensions
    {
        /// <summary>
        /// Returns null for a null collection and an empty list for an empty one; otherwise it
        /// returns one record per definition, in collection order.
        /// </summary>
        public static List<PropertyDwgDefinitionInfo> GetDefinitionsInfo(this PropertyDefinitionCollection propDefColl)
        {
            if (propDefColl == null)
                return null;

            List<PropertyDwgDefinitionInfo> propDefinitions = new List<PropertyDwgDefinitionInfo>();
            foreach (PropertyDefinition propDef in propDefColl)
            {
                PropertyDwgDefinitionInfo pdf = new PropertyDwgDefinitionInfo();
                pdf.Automatic = propDef.Automatic;
                pdf.ContainsFields = propDef.ContainsFields;                
                pdf.DataType = propDef.DataType;
                pdf.DefaultData = propDef.DefaultData;
                pdf.DefaultIsUnspecified = propDef.DefaultIsUnspecified;
                pdf.GlobalName = propDef.GlobalName;
                pdf.Id = propDef.Id;
                pdf.IsLocked = propDef.IsLocked;
                pdf.IsReadOnly = propDef.IsReadOnly;
                pdf.IsVisible = propDef.IsVisible;
                // The nested list definition is captured through GetListDefinitionInfo.
                pdf.ListDefinition = propDef.GetListDefinitionInfo();
                pdf.Name = propDef.Name;
                pdf.Description = propDef.Description;

                // UnitType is read only for Real definitions. The read can throw, and any
                // exception leaves UnitType null, whether or not the message is eNotApplicable.
                if (propDef.DataType == DataType.Real)
                {
                    try
                    {
                        pdf.UnitType = propDef.UnitType;
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message == "eNotApplicable")
                            pdf.UnitType = null;
                    }
                }
                else
                {
                    pdf.UnitType = null;
                }

                propDefinitions.Add(pdf);
            }

            return propDefinitions;
        }
    }

    public class PropertyDwgDefinitionInfo
    {
        public bool Automatic { get; set; }

        public bool ContainsFields { get; set; }

        public DataType DataType { get; set; }

        public object DefaultData { get; set; }

        public bool DefaultIsUnspecified { get; set; }

        public string GlobalName { get; set; }

        public int Id { get; set; }

        public bool IsLocked { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsVisible { get; set; }

        public ListDefinitionInfo ListDefinition { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public UnitType UnitType { get; set; }

        /// <summary>
        /// Copies the stored values onto an existing definition; ContainsFields and ListDefinition
        /// are not written back, and a null target is ignored.
        /// </summary>
        public void SetPropertyDefinitionInfo(PropertyDefinition propDef)
        {
            if(propDef == null)
                return;

            propDef.Automatic = this.Automatic;
            propDef.DataType = this.DataType;
            propDef.DefaultData = this.DefaultData;
            propDef.DefaultIsUnspecified = this.DefaultIsUnspecified;
            propDef.GlobalName = this.GlobalName;
            propDef.Id = this.Id;
            propDef.IsLocked = this.IsLocked;
            propDef.IsReadOnly = this.IsReadOnly;
            propDef.IsVisible = this.IsVisible;
            propDef.Name = this.Name;
            propDef.Description = this.Description;


            // UnitType is applied only when one was captured; if applying it fails, the error goes
            // to debug output and the values set above are kept.
            if (this.UnitType != null)
            {
                try
                {
                    propDef.UnitType = this.UnitType;
                }
                catch (Exception ex)
                {
                    Debug.Print(ex.Message);
                }
            }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }


    /// <summary>
    /// Groups the property set definitions found under one name; the constructor creates the list,
    /// so it starts empty rather than null.
    /// </summary>
    public class PropertySetDWGInfo
    {
        public string Name { get; set; }

        public List<PropertySetDwgDefinitionInfo> PropSetInfo { get; set; }

        public PropertySetDWGInfo()
        {
            this.PropSetInfo = new List<PropertySetDwgDefinitionInfo>();
        }

        public override string ToString()
        {
            return this.Name;
        }
    }


    public class PropertySetDwgDefinitionInfo  : DictionaryRecordInfo
    {
        public bool IsVisible
        {
            get; set;
        }

        public bool IsWriteable
        {
            get; set;
        }

        public bool AppliesToAll
        {
            get; set;
        }

        public StringCollection AppliesToFilter
        {
            get; set;
        }

        public bool IsStyleBased 
        {
            get; set;
        }

        public bool IsThreeState;



        /// <summary>
        /// Fills a property set definition from this record: flags, the applies-to filter with the
        /// style-based switch, the alternate name, and then one new PropertyDefinition per stored
        /// definition. Definitions must be non-null. IsLocked is set only after all definitions
        /// have been added.
        /// </summary>
        public void AssignDataToPropertySetDefinition(PropertySetDefinition propSetDef)
        {
            if (propSetDef == null)
                return;

            propSetDef.IsVisible = this.IsVisible;
            propSetDef.IsWriteable = this.IsWriteable;

            propSetDef.AppliesToAll = this.AppliesToAll;

            propSetDef.SetAppliesToFilter(this.AppliesToFilter, this.IsStyleBased);

            propSetDef.AlternateName = this.AlternateName;

            foreach (var def in this.Definitions)
            {
                // Each new definition is filled and added to the set's Definitions inside a using
                // block, so the wrapper is disposed once Add returns.
                using (var pdef = new PropertyDefinition())
                {
                    def.SetPropertyDefinitionInfo(pdef);
                    propSetDef.Definitions.Add(pdef);
                }
            }

            propSetDef.IsLocked = this.IsLocked;


            // An empty keynote or the literal text eKeyNotFound leaves the definition's keynote
            // unchanged.
            if (!string.IsNullOrEmpty(this.Keynote) && this.Keynote != "eKeyNotFound")
                propSetDef.Keynote = this.Keynote;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    public class PropertySetInformation
    {
        public string PropertySetName { get; set; }

        public List<string> AttributeNames { get; set; }

        public PropertySetInformation()
        {
            this.AttributeNames = new List<string>();
        }

        public override string ToString()
        {
            return this.PropertySetName;
        }

        /// <summary>
        /// Names are compared as strings, but AttributeNames are compared with == on
        /// List&lt;string&gt;, which compares references; two objects are equal only when they
        /// share the same list instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            var x = obj as PropertySetInformation;
            if (x == null)
                return false;

            return this.PropertySetName == x.PropertySetName && this.AttributeNames == x.AttributeNames;
        }

        /// <summary>
        /// Computes (27 * 7 + nameHash) * 7 + listHash with overflow allowed, so with both members
        /// null the result is 1323. The list hash is also reference-based, which keeps it
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            const int seed = 27;
            const int multiplier = 7;

            int hash = seed;

            unchecked
            {
                hash = (hash * multiplier) + (this.PropertySetName == null ? 0 : this.PropertySetName.GetHashCode());
                hash = (hash * multiplier) + (this.AttributeNames == null ? 0 : this.AttributeNames.GetHashCode());
            }

            return hash;
        }
    }
}
