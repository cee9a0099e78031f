// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices objects: the base object and entity,
// dictionaries, xrecords with result buffers, and the block table with model space.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class DBObject : RXObject
    {
        public ObjectId ObjectId => Database == null ? ObjectId.Null : new ObjectId(this);
        public Handle Handle { get; internal set; }
        public Database Database { get; internal set; }
        public ObjectId OwnerId { get; internal set; }
        public ObjectId ExtensionDictionary { get; internal set; }
        public bool IsErased { get; internal set; }
        public bool IsWriteEnabled { get; internal set; }

        public void CreateExtensionDictionary()
        {
            if (!ExtensionDictionary.IsNull) return;
            var dict = new DBDictionary();
            Database.AddObject(dict, this);
            ExtensionDictionary = dict.ObjectId;
        }

        public void UpgradeOpen()
        {
            Transaction tr = Database?.TransactionManager.TopTransaction;
            if (tr != null) tr.NoteWrite(this); else IsWriteEnabled = true;
        }

        /// <summary>
        /// DowngradeOpen does nothing in this stub, so IsWriteEnabled stays true, whereas AutoCAD
        /// reopens the object for read.
        /// </summary>
        public void DowngradeOpen() { }

        public void Erase() { Erase(true); }

        public void Erase(bool erasing)
        {
            // Erase runs here on an object that is not open for write, whereas AutoCAD throws
            // eNotOpenForWrite.
            if (IsErased == erasing) return;
            IsErased = erasing;
            if (erasing) DetachFromOwner();
            Database?.RaiseErased(this, erasing);
        }

        #region Stand-in internals

        /// <summary>Called once the object has its handle in a database.</summary>
        internal virtual void OnAddedToDatabase() { }

        internal void DetachFromOwner()
        {
            if (OwnerId.Target is DBDictionary dict) dict.RemoveEntry(ObjectId);
        }

        /// <summary>The owner an object gets in a drawing file line that names none.</summary>
        internal virtual DBObject DefaultOwner(Database db) { return null; }

        /// <summary>The dictionary key an object gets in a drawing file line that names none.</summary>
        internal virtual string DefaultKey => null;

        internal virtual void WriteFields(DrawingRecord record) { }
        internal virtual void ReadFields(DrawingRecord record) { }

        #endregion
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        public ObjectId LayerId
        {
            get
            {
                var layers = (LayerTable)Database?.LayerTableId.Target;
                return layers != null && layers.Has(Layer) ? layers[Layer] : ObjectId.Null;
            }
            set { Layer = ((SymbolTableRecord)value.Target).Name; }
        }

        /// <summary>Entities without geometry of their own have empty extents at the origin.</summary>
        public virtual Extents3d GeometricExtents => new Extents3d();

        #region Display properties (kept, not drawn)

        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);
        public int ColorIndex { get => Color.ColorIndex; set => Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, (short)value); }
        public string Linetype { get; set; } = "ByLayer";
        public double LinetypeScale { get; set; } = 1.0;
        public LineWeight LineWeight { get; set; } = LineWeight.ByLayer;
        public string Material { get; set; } = "ByLayer";
        public string PlotStyleName { get; set; } = "ByLayer";
        public Colors.Transparency Transparency { get; set; }

        /// <summary>The drawing's current settings: layer 0, colour and the rest by layer.</summary>
        public void SetDatabaseDefaults()
        {
            // Only the layer (0) and the colour (ByLayer) are reset here, whereas AutoCAD takes
            // the current layer, colour, linetype, linetype scale, lineweight and the rest from
            // the drawing's settings.
            Layer = "0";
            Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByLayer, 256);
        }

        #endregion

        /// <summary>Moves, turns or scales the entity's geometry.</summary>
        public void TransformBy(Geometry.Matrix3d transform) { TransformGeometry(transform); }
        internal virtual void TransformGeometry(Geometry.Matrix3d transform) { }

        /// <summary>
        /// Highlight and Unhighlight do nothing in this stub, whereas AutoCAD redraws the entity
        /// highlighted or plain.
        /// </summary>
        public void Highlight(FullSubentityPath subId, bool highlightAll) { }
        public void Unhighlight(FullSubentityPath subId, bool highlightAll) { }

        internal override DBObject DefaultOwner(Database db) { return db.ModelSpace; }
    }

    public class DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Objects by name; keys compare without case.</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private readonly Dictionary<string, DBObject> _entries = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _order = new List<string>();

        public int Count => _order.Count;

        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (_entries.TryGetValue(searchKey, out DBObject old) && old != newValue) RemoveEntry(old.ObjectId);
            if (!_entries.ContainsKey(searchKey)) _order.Add(searchKey);
            _entries[searchKey] = newValue;
            if (Database != null) Database.AddObject(newValue, this);
            return newValue.ObjectId;
        }

        public ObjectId GetAt(string entryName)
        {
            if (!_entries.TryGetValue(entryName, out DBObject obj)) throw new Runtime.Exception(ErrorStatus.KeyNotFound, entryName);
            return obj.ObjectId;
        }

        public bool Contains(string entryName) { return _entries.ContainsKey(entryName); }

        /// <summary>Renames an entry, keeping its place.</summary>
        public void SetName(string oldName, string newName)
        {
            DBObject obj = _entries[oldName];
            _entries.Remove(oldName);
            _entries[newName] = obj;
            _order[_order.FindIndex(k => k.Equals(oldName, StringComparison.OrdinalIgnoreCase))] = newName;
        }

        public bool Contains(ObjectId id) { return _entries.Values.Any(o => o.ObjectId == id); }

        internal void RemoveEntry(ObjectId id)
        {
            string key = _order.FirstOrDefault(k => _entries[k].ObjectId == id);
            if (key == null) return;
            _entries.Remove(key);
            _order.Remove(key);
        }

        internal string KeyOf(DBObject obj) { return _order.FirstOrDefault(k => _entries[k] == obj); }

        internal override void OnAddedToDatabase()
        {
            foreach (DBObject obj in _entries.Values) Database.AddObject(obj, this);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            return _order.Select(k => new DBDictionaryEntry(k, _entries[k].ObjectId)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum DxfCode
    {
        Start = 0,
        Text = 1,
        LayerName = 8,
        Operator = -4,
        SoftPointerId = 330
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }
        public void Add(TypedValue value) { _values.Add(value); }
        public TypedValue[] AsArray() { return _values.ToArray(); }
        public ResultBufferEnumerator GetEnumerator() { return new ResultBufferEnumerator(_values); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// Dispose does nothing here, whereas AutoCAD's ResultBuffer frees the native buffer it
        /// wraps.
        /// </summary>
        public void Dispose() { }
    }

    public class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> _values;
        private int _index = -1;
        internal ResultBufferEnumerator(List<TypedValue> values) { _values = values; }
        public TypedValue Current => _values[_index];
        object IEnumerator.Current => Current;
        public bool MoveNext() { return ++_index < _values.Count; }
        public void Reset() { _index = -1; }
    }

    public class Xrecord : DBObject
    {
        private TypedValue[] _data = new TypedValue[0];

        public ResultBuffer Data
        {
            get { return new ResultBuffer(_data); }
            set { _data = value == null ? new TypedValue[0] : value.AsArray(); }
        }

        public bool XlateReferences { get; set; }

        internal override void WriteFields(DrawingRecord record)
        {
            foreach (TypedValue tv in _data) record.AddTypedValue(tv);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            _data = record.GetTypedValues().ToArray();
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; } = "";

        internal override void WriteFields(DrawingRecord record) { record.Set("name", Name); }
        internal override void ReadFields(DrawingRecord record) { Name = record.Get("name", Name); }
    }

    public class BlockTable : DBObject, IEnumerable<ObjectId>
    {
        internal Dictionary<string, BlockTableRecord> Records { get; } = new Dictionary<string, BlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A name that is not in the table throws the .NET KeyNotFoundException here, whereas
        /// AutoCAD throws its own runtime exception with eKeyNotFound.
        /// </summary>
        public ObjectId this[string key] => Records[key].ObjectId;
        public bool Has(string key) { return Records.ContainsKey(key); }

        public ObjectId Add(BlockTableRecord record)
        {
            // A record whose name is already in the table replaces that entry here, whereas
            // AutoCAD throws a duplicate-record-name error.
            Records[record.Name] = record;
            return Database.AddObject(record, this);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return Records.Values.Select(r => r.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A block; model space holds the drawing's entities.</summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";

        internal List<Entity> Entities { get; } = new List<Entity>();
        internal List<DynamicBlockReferenceProperty> DynamicProperties { get; } = new List<DynamicBlockReferenceProperty>();

        public bool IsDynamicBlock => DynamicProperties.Count > 0;
        public bool HasAttributeDefinitions => Entities.Any(e => e is AttributeDefinition && !e.IsErased);
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.False;

        /// <summary>The drawing an xref block refers to; empty for an ordinary block.</summary>
        public string PathName { get; set; } = "";
        public bool IsFromExternalReference => PathName.Length > 0;

        private Database _xrefDatabase;

        /// <summary>The xref's drawing, read on first use from its path (relative paths from the host drawing's folder); null for an ordinary block or a missing file.</summary>
        public Database GetXrefDatabase(bool incrementUnresolved)
        {
            if (!IsFromExternalReference) return null;
            if (_xrefDatabase == null)
            {
                string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Database.Filename) ?? "", PathName);
                if (!System.IO.File.Exists(path)) return null;
                _xrefDatabase = new Database(false, true) { XrefHost = Database };
                _xrefDatabase.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, false, "");
            }
            return _xrefDatabase;
        }

        /// <summary>Drawing file: name, path (xrefs), dyn=Name:UnitsType:TypeCode:Value per dynamic property.</summary>
        internal override void WriteFields(DrawingRecord record)
        {
            base.WriteFields(record);
            if (PathName.Length > 0) record.Set("path", PathName);
            foreach (var p in DynamicProperties) record.Add("dyn", p.PropertyName + ":" + p.UnitsType + ":" + p.PropertyTypeCode + ":" + Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        internal override void ReadFields(DrawingRecord record)
        {
            base.ReadFields(record);
            PathName = record.Get("path");
            foreach (string[] d in record.GetAll("dyn").Select(x => x.Split(new[] { ':' }, 4)))
            {
                DynamicProperties.Add(new DynamicBlockReferenceProperty
                {
                    PropertyName = d[0],
                    UnitsType = d.Length > 1 ? (DynamicBlockReferencePropertyUnitsType)Enum.Parse(typeof(DynamicBlockReferencePropertyUnitsType), d[1], true) : DynamicBlockReferencePropertyUnitsType.NoUnits,
                    PropertyTypeCode = d.Length > 2 ? short.Parse(d[2], System.Globalization.CultureInfo.InvariantCulture) : (short)DwgDataType.kDwgReal,
                    Value = d.Length > 3 ? d[3] : null
                });
            }
        }

        public ObjectId AppendEntity(Entity entity)
        {
            Entities.Add(entity);
            return Database.AddObject(entity, this);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return Entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
