// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices block references, attributes,
// dynamic block properties, annotation scale contexts and inserting one drawing into another as a
// block. A block definition's dynamic properties are held on the definition and copied to each
// reference made from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DwgDataType
    {
        kDwgNull = 0, kDwgReal = 1, kDwgInt32 = 2, kDwgInt16 = 3, kDwgInt8 = 4, kDwgText = 5, kDwgBChunk = 6,
        kDwgHandle = 7, kDwgHardOwnershipId = 8, kDwgSoftOwnershipId = 9, kDwgHardPointerId = 10,
        kDwgSoftPointerId = 11, kDwg3Real = 12, kDwgInt64 = 13, kDwgNotRecognized = 19
    }

    public enum DynamicBlockReferencePropertyUnitsType { NoUnits = 0, Angular = 1, Distance = 2, Area = 3 }

    public enum AnnotativeStates { NotApplicable = 0, False = 1, True = 2 }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class DynamicBlockReferenceProperty
    {
        public string PropertyName { get; set; } = "";
        public string Description { get; set; } = "";
        public bool ReadOnly { get; set; }
        public DynamicBlockReferencePropertyUnitsType UnitsType { get; set; }
        public short PropertyTypeCode { get; set; } = (short)DwgDataType.kDwgReal;
        public object Value { get; set; }

        internal DynamicBlockReferenceProperty Copy() { return (DynamicBlockReferenceProperty)MemberwiseClone(); }
    }

    public class DynamicBlockReferencePropertyCollection : IEnumerable<DynamicBlockReferenceProperty>, IDisposable
    {
        private readonly List<DynamicBlockReferenceProperty> _props;
        internal DynamicBlockReferencePropertyCollection(List<DynamicBlockReferenceProperty> props) { _props = props; }
        public int Count => _props.Count;
        public IEnumerator<DynamicBlockReferenceProperty> GetEnumerator() { return _props.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class AttributeDefinition : Entity
    {
        public string Tag { get; set; } = "";
        public string Prompt { get; set; } = "";
        public string TextString { get; set; } = "";
        public bool Constant { get; set; }
        public Point3d Position { get; set; }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("tag", Tag);
            record.Set("prompt", Prompt);
            record.Set("text", TextString);
            record.SetPoint("position", Position);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Tag = record.Get("tag");
            Prompt = record.Get("prompt");
            TextString = record.Get("text");
            Position = record.GetPoint("position");
        }
    }

    public class AttributeReference : Entity
    {
        public string Tag { get; set; } = "";
        public string TextString { get; set; } = "";
        public Point3d Position { get; set; }

        /// <summary>
        /// In this stub the block transform is ignored and Position is left unchanged. Only the
        /// tag, text and layer are copied. AutoCAD also places the attribute by the definition's
        /// position run through the transform.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition definition, Matrix3d blockTransform)
        {
            Tag = definition.Tag;
            TextString = definition.TextString;
            Layer = definition.Layer;
        }

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("tag", Tag);
            record.Set("text", TextString);
            record.SetPoint("position", Position);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Tag = record.Get("tag");
            TextString = record.Get("text");
            Position = record.GetPoint("position");
        }
    }

    /// <summary>The attributes of a block reference (they are owned by it).</summary>
    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference _owner;
        internal AttributeCollection(BlockReference owner) { _owner = owner; }
        public int Count => _owner.Attributes.Count;

        public ObjectId AppendAttribute(AttributeReference attribute)
        {
            _owner.Attributes.Add(attribute);
            return _owner.Database.AddObject(attribute, _owner);
        }

        public IEnumerator<ObjectId> GetEnumerator() { return _owner.Attributes.Where(a => !a.IsErased).Select(a => a.ObjectId).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ObjectContext
    {
        internal ObjectContext(string name) { Name = name; }
        public string Name { get; }
    }

    public class ObjectContextCollection
    {
        internal ObjectContextCollection(string name) { CurrentContext = new ObjectContext(name); }
        public ObjectContext CurrentContext { get; }
    }

    public class ObjectContextManager
    {
        internal ObjectContextManager(Database db) { _db = db; }
        private readonly Database _db;
        /// <summary>
        /// The collection name is ignored. Every call returns a new collection whose only content
        /// is a current context named after the drawing's current annotation scale. AutoCAD returns
        /// the named collection with all of its contexts.
        /// </summary>
        public ObjectContextCollection GetContextCollection(string collectionName) { return new ObjectContextCollection(_db.Cannoscale.Name); }
    }

    /// <summary>An insert of a block definition. Drawing file: block= (definition handle), position=, rotation=, scale=x,y,z, dyn.Name=value.</summary>
    public class BlockReference : Entity
    {
        internal readonly List<AttributeReference> Attributes = new List<AttributeReference>();
        private List<DynamicBlockReferenceProperty> _dynamicProperties;

        internal BlockReference() { }

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; set; }
        public double Rotation { get; set; }
        public Scale3d ScaleFactors { get; set; } = new Scale3d(1);
        public string Name => (BlockTableRecord.Target as BlockTableRecord)?.Name ?? "";
        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        /// <summary>
        /// Only the position and the rotation about Z are applied. ScaleFactors is left out, unlike
        /// AutoCAD, whose block transform also scales and follows the reference's normal.
        /// </summary>
        public Matrix3d BlockTransform => Matrix3d.Displacement(Position - Point3d.Origin) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin);

        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection
        {
            get
            {
                if (_dynamicProperties == null)
                {
                    _dynamicProperties = ((BlockTableRecord.Target as BlockTableRecord)?.DynamicProperties ?? new List<DynamicBlockReferenceProperty>()).Select(p => p.Copy()).ToList();
                }
                return new DynamicBlockReferencePropertyCollection(_dynamicProperties);
            }
        }

        /// <summary>
        /// This stub's body is empty, so no context is recorded. In AutoCAD the scale context is
        /// added to the annotative reference.
        /// </summary>
        public void AddContext(ObjectContext context) { }

        /// <summary>
        /// A single point at the insertion position, where AutoCAD gives the extents of the block's
        /// contents after the reference's transform.
        /// </summary>
        public override Extents3d GeometricExtents => new Extents3d(Position, Position);

        internal override void OnAddedToDatabase()
        {
            foreach (AttributeReference a in Attributes) Database.AddObject(a, this);
        }

        internal override void WriteFields(DrawingRecord record)
        {
            record.SetId("block", BlockTableRecord);
            record.SetPoint("position", Position);
            record.SetDouble("rotation", Rotation);
            record.Set("scale", DrawingRecord.Format(ScaleFactors.X) + "," + DrawingRecord.Format(ScaleFactors.Y) + "," + DrawingRecord.Format(ScaleFactors.Z));
            foreach (DynamicBlockReferenceProperty p in DynamicBlockReferencePropertyCollection) record.Set("dyn." + p.PropertyName, Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }

        internal override void ReadFields(DrawingRecord record)
        {
            BlockTableRecord = record.GetId("block");
            Position = record.GetPoint("position");
            Rotation = record.GetDouble("rotation");
            double[] s = record.GetDoubles("scale");
            if (s.Length == 3) ScaleFactors = new Scale3d(s[0], s[1], s[2]);
            foreach (var f in record.Fields.Where(f => f.Key.StartsWith("dyn.")))
            {
                DynamicBlockReferenceProperty p = DynamicBlockReferencePropertyCollection.FirstOrDefault(d => d.PropertyName == f.Key.Substring(4));
                if (p != null) p.Value = f.Value;
            }
        }
    }
}
