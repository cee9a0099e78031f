// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices symbol tables for layers and
// linetypes. A drawing file line "LayerTableRecord name=Roads" adds a layer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>A table of named records, names compare without case.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal readonly List<SymbolTableRecord> Records = new List<SymbolTableRecord>();

        public bool Has(string key) { return Records.Any(r => !r.IsErased && r.Name.Equals(key, StringComparison.OrdinalIgnoreCase)); }

        public ObjectId this[string key]
        {
            get
            {
                SymbolTableRecord rec = Records.FirstOrDefault(r => !r.IsErased && r.Name.Equals(key, StringComparison.OrdinalIgnoreCase));
                if (rec == null) throw new Runtime.Exception(Runtime.ErrorStatus.KeyNotFound, key);
                return rec.ObjectId;
            }
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            if (Has(record.Name)) throw new Runtime.Exception(Runtime.ErrorStatus.DuplicateKey, record.Name);
            Records.Add(record);
            return Database.AddObject(record, this);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return Records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LayerTable : SymbolTable { }

    public class LinetypeTable : SymbolTable { }

    public class LayerTableRecord : SymbolTableRecord
    {
        public bool IsLocked { get; set; }
        public Colors.Color Color { get; set; } = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        private ObjectId _linetypeObjectId;

        /// <summary>The layer's linetype: Continuous unless set.</summary>
        public ObjectId LinetypeObjectId
        {
            get
            {
                var linetypes = (LinetypeTable)Database?.LinetypeTableId.Target;
                return _linetypeObjectId.IsNull && linetypes != null && linetypes.Has("Continuous") ? linetypes["Continuous"] : _linetypeObjectId;
            }
            set { _linetypeObjectId = value; }
        }
        public AnnotativeStates Annotative { get; set; } = AnnotativeStates.NotApplicable;
        public string Description { get; set; } = "";
        public ResultBuffer XData { get; set; }
        public LineWeight LineWeight { get; set; } = LineWeight.ByLineWeightDefault;
        public Colors.Transparency Transparency { get; set; }

        internal override DBObject DefaultOwner(Database db) { return db.LayerTableId.Target; }

        internal override void WriteFields(DrawingRecord record)
        {
            base.WriteFields(record);
            record.Set("locked", IsLocked.ToString());
        }

        internal override void ReadFields(DrawingRecord record)
        {
            base.ReadFields(record);
            IsLocked = record.GetBool("locked");
        }
    }

    /// <summary>
    /// The host's LineWeight enum also has ByBlock = -2 and a value for each standard weight. This
    /// stub defines only these three.
    /// </summary>
    public enum LineWeight { ByLayer = -1, ByLineWeightDefault = -3, LineWeight050 = 50 }

    /// <summary>
    /// Clone in this stub copies only Name. The host's Clone copies all of the record's data.
    /// </summary>
    public class LinetypeTableRecord : SymbolTableRecord
    {
        /// <summary>A copy not in a drawing.</summary>
        public object Clone() { return new LinetypeTableRecord { Name = Name }; }

        internal override DBObject DefaultOwner(Database db) { return db.LinetypeTableId.Target; }
    }
}
