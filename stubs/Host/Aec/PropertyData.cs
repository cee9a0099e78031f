// Stand-in for the CAD host: the property-set API (Autodesk.Aec.PropertyData and its
// DatabaseServices): property-set definitions in a drawing dictionary, and property sets holding an
// object's values by property name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec
{
    public enum BuiltInType { Unitless, Distance, Area, Volume, Angular, Slope }
}

namespace Autodesk.Aec.DatabaseServices
{
    public class UnitsValue
    {
        public BuiltInType Type { get; set; } = BuiltInType.Unitless;
    }

    /// <summary>A drawing dictionary of named records (the base of the property-set definition dictionary).</summary>
    public abstract class DictionaryWithDefaults : IDisposable
    {
        private readonly Database _db;
        private readonly string _key;

        protected DictionaryWithDefaults(Database db, string key)
        {
            _db = db;
            _key = key;
        }

        internal DBDictionary Dictionary => Civil.ApplicationServices.CivilDocument.CivilDictionary(_db, _key);

        public ObjectIdCollection Records => new ObjectIdCollection(Dictionary.Select(e => e.Value).ToArray());

        /// <summary>
        /// The transaction argument is ignored in this stub, which reads the dictionary straight
        /// from the drawing; in the AEC API the record is looked up through that transaction.
        /// </summary>
        public bool Has(string name, Transaction transaction) { return Dictionary.Contains(name); }
        public ObjectId GetAt(string name) { return Dictionary.GetAt(name); }
        /// <summary>A record is named by its key in the dictionary.</summary>
        public void AddNewRecord(string name, DBObject record)
        {
            if (record is PropertyData.DatabaseServices.PropertySetDefinition definition) definition.Name = name;
            Dictionary.SetAt(name, record);
        }

        public void Dispose() { }
    }
}

namespace Autodesk.Aec.PropertyData
{
    public enum DataType { Text, Integer, Real, TrueFalse, AutoIncrement, AlphaIncrement, List, Graphic }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    using DataType = Autodesk.Aec.PropertyData.DataType;

    public class DictionaryPropertySetDefinitions : DictionaryWithDefaults
    {
        internal const string Key = "AEC_PROPERTY_SET_DEFS";
        public DictionaryPropertySetDefinitions(Database db) : base(db, Key) { }
    }

    public class PropertyDefinition : IDisposable
    {
        public string Name { get; set; } = "";
        public DataType DataType { get; set; } = DataType.Text;
        public UnitsValue UnitType { get; set; } = new UnitsValue();
        public string Description { get; set; } = "";
        public bool Automatic { get; set; }
        public bool ContainsFields { get; set; }
        public object DefaultData { get; set; } = "";
        public bool DefaultIsUnspecified { get; set; }
        public string GlobalName { get; set; } = "";
        public int Id { get; set; }
        public bool IsLocked { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsVisible { get; set; } = true;
        public ObjectId ListDefinitionId { get; set; }

        /// <summary>
        /// Both methods do nothing in this stub, so a new property definition keeps the starting
        /// values of its properties above; in the AEC API they set the definition's standard values
        /// and the drawing's default values.
        /// </summary>
        public void SetToStandard(Database db) { }
        public void SubSetDatabaseDefaults(Database db) { }
        public void Dispose() { }
    }

    public class PropertyDefinitionCollection : IEnumerable<PropertyDefinition>
    {
        internal readonly List<PropertyDefinition> Items = new List<PropertyDefinition>();
        public int Count => Items.Count;
        public int Add(PropertyDefinition definition) { Items.Add(definition); return Items.Count - 1; }
        public IEnumerator<PropertyDefinition> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Drawing file: name, appliesToAll, filter=ClassA,ClassB and def=Name:DataType[:Unit] per property.</summary>
    public class PropertySetDefinition : DBObject
    {
        public string Name { get; set; } = "";
        public bool AppliesToAll { get; set; }
        public StringCollection AppliesToFilter { get; } = new StringCollection();
        public PropertyDefinitionCollection Definitions { get; } = new PropertyDefinitionCollection();
        public string AlternateName { get; set; } = "";
        public string LocalizedName => Name;
        public AutomaticSpaceBoundary AutomaticallyBoundSpaces { get; set; }
        public ClassificationCollection Classifications { get; } = new ClassificationCollection();
        public bool IsLocked { get; set; }
        public bool IsStyleBased { get; private set; }
        public bool IsVisible { get; set; } = true;
        public bool IsWriteable { get; set; } = true;
        public string Keynote { get; set; } = "";

        public void SetAppliesToFilter(StringCollection filter, bool isStyleBased)
        {
            AppliesToFilter.Clear();
            if (filter != null) foreach (string f in filter) AppliesToFilter.Add(f);
            IsStyleBased = isStyleBased;
        }

        /// <summary>
        /// Both methods do nothing in this stub, so a new property-set definition keeps the
        /// starting values of its properties above; in the AEC API they set the standard values and
        /// the drawing's default values.
        /// </summary>
        public void SetToStandard(Database db) { }
        public void SubSetDatabaseDefaults(Database db) { }

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return new DictionaryPropertySetDefinitions(db).Dictionary; }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.Set("appliesToAll", AppliesToAll.ToString());
            record.Set("filter", string.Join(",", AppliesToFilter.Cast<string>()));
            foreach (PropertyDefinition d in Definitions) record.Add("def", d.Name + ":" + d.DataType + ":" + d.UnitType.Type);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            AppliesToAll = record.GetBool("appliesToAll");
            AppliesToFilter.AddRange(record.Get("filter").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (string[] d in record.GetAll("def").Select(s => s.Split(':')))
            {
                Definitions.Items.Add(new PropertyDefinition
                {
                    Name = d[0],
                    DataType = d.Length > 1 ? (DataType)Enum.Parse(typeof(DataType), d[1], true) : DataType.Text,
                    UnitType = new UnitsValue { Type = d.Length > 2 ? (BuiltInType)Enum.Parse(typeof(BuiltInType), d[2], true) : BuiltInType.Unitless },
                });
            }
        }
    }

    /// <summary>
    /// One object's values for one definition, typed by the definition when read. Drawing file:
    /// object=, definition= and v.Name=value.
    /// </summary>
    public class PropertySet : DBObject
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ObjectId PropertySetDefinition { get; internal set; }
        internal ObjectId OwnerObject { get; set; }

        private PropertySetDefinition Definition => (PropertySetDefinition)PropertySetDefinition.Target;

        public int PropertyNameToId(string name)
        {
            int index = Definition.Definitions.Items.FindIndex(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new AutoCAD.Runtime.Exception(AutoCAD.Runtime.ErrorStatus.KeyNotFound, "eKeyNotFound");
            return index;
        }

        public string PropertySetDefinitionName => Definition?.Name ?? "";

        public PropertySetData GetPropertySetDataAt(int id) { return new PropertySetData(Definition.Definitions.Items[id].DataType); }

        /// <summary>Stores a value (as text) for the property with this id.</summary>
        public void SetAt(int id, object value)
        {
            Values[Definition.Definitions.Items[id].Name] = value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public object GetAt(int id)
        {
            PropertyDefinition def = Definition.Definitions.Items[id];
            return Values.TryGetValue(def.Name, out string value) ? Parse(def.DataType, value) : null;
        }

        internal override string DefaultKey => Handle.ToString();
        internal override DBObject DefaultOwner(Database db) { return Civil.ApplicationServices.CivilDocument.CivilDictionary(db, "AEC_PROPERTY_SETS"); }

        internal override void WriteFields(DrawingRecord record)
        {
            record.SetId("object", OwnerObject);
            record.SetId("definition", PropertySetDefinition);
            foreach (var v in Values) record.Set("v." + v.Key, v.Value);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            OwnerObject = record.GetId("object");
            PropertySetDefinition = record.GetId("definition");
            foreach (var f in record.Fields.Where(f => f.Key.StartsWith("v."))) Values[f.Key.Substring(2)] = f.Value;
        }

        private static object Parse(DataType type, string text)
        {
            switch (type)
            {
                case DataType.Real: return double.Parse(text, CultureInfo.InvariantCulture);
                case DataType.Integer:
                case DataType.AutoIncrement: return int.Parse(text, CultureInfo.InvariantCulture);
                case DataType.TrueFalse: return bool.Parse(text);
                default: return text;
            }
        }
    }

    public class PropertySetData
    {
        internal PropertySetData(DataType dataType) { DataType = dataType; }
        public DataType DataType { get; }
    }

    public static class PropertyDataServices
    {
        /// <summary>Attaches a property set of the definition to the object, unless it has one.</summary>
        public static void AddPropertySet(DBObject dbObj, ObjectId propertySetDefinitionId)
        {
            if (GetPropertySets(dbObj).Any(id => ((PropertySet)id.Target).PropertySetDefinition == propertySetDefinitionId)) return;
            var set = new PropertySet { PropertySetDefinition = propertySetDefinitionId, OwnerObject = dbObj.ObjectId };
            ((DBDictionary)set.DefaultOwner(dbObj.Database)).SetAt(Guid.NewGuid().ToString("N"), set);
        }

        public static ObjectIdCollection GetPropertySets(DBObject dbObj)
        {
            var nod = (DBDictionary)dbObj.Database.NamedObjectsDictionaryId.Target;
            if (!nod.Contains("AEC_PROPERTY_SETS")) return new ObjectIdCollection();
            var sets = (DBDictionary)nod.GetAt("AEC_PROPERTY_SETS").Target;
            return new ObjectIdCollection(sets.Select(e => e.Value).Where(id => ((PropertySet)id.Target).OwnerObject == dbObj.ObjectId).ToArray());
        }
    }
}
