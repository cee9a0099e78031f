// Stand-in for the geodata access API: commands (OSGeo.FDO.Commands, .Schema, .Feature: apply
// schema, insert, select with its feature reader), property values and the literal values of
// OSGeo.FDO.Expression.
using System;
using System.Collections.Generic;
using System.Linq;
using OSGeo.FDO.Connections;
using OSGeo.FDO.Expression;
using OSGeo.FDO.Schema;

namespace OSGeo.FDO.Expression
{
    public abstract class ValueExpression
    {
        internal object Value { get; set; }
    }

    public class DataValue : ValueExpression
    {
        /// <summary>
        /// In FDO, DataValue is abstract and a date is passed as a DateTimeValue. This stub builds
        /// a date value straight from DataValue.
        /// </summary>
        public DataValue(DateTime value)
        {
            Value = value;
        }

        protected DataValue()
        {
        }
    }

    public class StringValue : DataValue
    {
        public StringValue(string value) { Value = value; }
    }

    public class DecimalValue : DataValue
    {
        public DecimalValue(double value) { Value = value; }
    }

    public class Int64Value : DataValue
    {
        public Int64Value(long value) { Value = value; }
    }

    public class BooleanValue : DataValue
    {
        public BooleanValue(bool value) { Value = value; }
    }

    public class GeometryValue : ValueExpression
    {
        public GeometryValue(byte[] fgf) { Value = fgf; }
    }
}

namespace OSGeo.FDO.Commands
{
    /// <summary>
    /// FDO names these CommandType_Select, CommandType_Insert and CommandType_ApplySchema and has
    /// many more. This stub knows only these three, under shorter names.
    /// </summary>
    public enum CommandType
    {
        Select,
        Insert,
        ApplySchema
    }

    public interface ICommand
    {
    }

    public class PropertyValue
    {
        public PropertyValue(string name, ValueExpression value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public ValueExpression Value { get; }
    }

    public class PropertyValueCollection : List<PropertyValue>
    {
    }

    public class ParameterValueCollection
    {
    }
}

namespace OSGeo.FDO.Commands.Schema
{
    public interface IApplySchema : ICommand
    {
        FeatureSchema FeatureSchema { get; set; }
        void Execute();
    }

    /// <summary>Writes an empty shapefile for each feature class of the schema.</summary>
    internal class ApplySchemaCommand : IApplySchema
    {
        private readonly ShpConnection _connection;

        internal ApplySchemaCommand(ShpConnection connection) { _connection = connection; }

        public FeatureSchema FeatureSchema { get; set; }

        public void Execute()
        {
            foreach (FeatureClass featureClass in FeatureSchema.Classes.OfType<FeatureClass>())
            {
                ShpStore.Create(_connection.PathOf(featureClass.Name), featureClass);
            }
        }
    }
}

namespace OSGeo.FDO.Commands.Feature
{
    public interface IFeatureReader : IDisposable
    {
        bool ReadNext();
        ClassDefinition GetClassDefinition();
        bool IsNull(string name);
        byte[] GetGeometry(string name);
        string GetString(string name);
        byte GetByte(string name);
        short GetInt16(string name);
        int GetInt32(string name);
        long GetInt64(string name);
        float GetSingle(string name);
        double GetDouble(string name);
        bool GetBoolean(string name);
        DateTime GetDateTime(string name);
        void Close();
    }

    public interface IInsert : ICommand
    {
        PropertyValueCollection PropertyValues { get; }
        void SetFeatureClassName(string className);
        /// <summary>
        /// FDO's IInsert.Execute returns a feature reader over the inserted features. Here it
        /// returns nothing.
        /// </summary>
        void Execute();
    }

    public interface ISelect : ICommand
    {
        void SetFeatureClassName(string className);
        void SetFilter(string filter);
        IFeatureReader Execute();
    }

    /// <summary>
    /// Adds one feature from the property values (the geometry as FGF). The features are written
    /// when the connection closes.
    /// </summary>
    internal class InsertCommand : IInsert
    {
        private readonly ShpConnection _connection;
        private string _className;

        internal InsertCommand(ShpConnection connection) { _connection = connection; }

        public PropertyValueCollection PropertyValues { get; } = new PropertyValueCollection();

        public void SetFeatureClassName(string className) { _className = className; }

        public void Execute()
        {
            var feature = new ShpFeature();
            foreach (PropertyValue value in PropertyValues)
            {
                if (value.Value is GeometryValue) feature.Geometry = ShpStore.FromFgf((byte[])value.Value.Value);
                else feature.Values[value.Name] = value.Value.Value;
            }
            _connection.AddInserted(_className, feature);
        }
    }

    /// <summary>Reads the features of a shapefile that pass the filter text.</summary>
    internal class SelectCommand : ISelect
    {
        private readonly ShpConnection _connection;
        private string _className;
        private string _filter;

        internal SelectCommand(ShpConnection connection) { _connection = connection; }

        public void SetFeatureClassName(string className) { _className = className; }

        public void SetFilter(string filter) { _filter = filter; }

        public IFeatureReader Execute()
        {
            string path = _connection.FileName ?? _connection.PathOf(_className);
            List<ShpFeature> features = ShpStore.Read(path, out FeatureClass featureClass);
            var filter = new ShpFilter(_filter);
            return new FeatureReader(featureClass, features.Where(filter.Matches).ToList());
        }
    }

    internal class FeatureReader : IFeatureReader
    {
        private readonly FeatureClass _class;
        private readonly List<ShpFeature> _features;
        private int _index = -1;

        internal FeatureReader(FeatureClass featureClass, List<ShpFeature> features)
        {
            _class = featureClass;
            _features = features;
        }

        private ShpFeature Current => _features[_index];

        public bool ReadNext() { return ++_index < _features.Count; }
        public ClassDefinition GetClassDefinition() { return _class; }
        public bool IsNull(string name) { return name == _class.GeometryProperty.Name ? Current.Geometry == null : Value(name) == null; }
        /// <summary>
        /// The name is ignored, and the current feature's geometry is returned whatever property is
        /// named. The FDO reader reads the named property.
        /// </summary>
        public byte[] GetGeometry(string name) { return ShpStore.ToFgf(Current.Geometry); }
        public string GetString(string name) { return (string)Value(name); }
        public byte GetByte(string name) { return Convert.ToByte(Value(name)); }
        public short GetInt16(string name) { return Convert.ToInt16(Value(name)); }
        public int GetInt32(string name) { return Convert.ToInt32(Value(name)); }
        public long GetInt64(string name) { return Convert.ToInt64(Value(name)); }
        public float GetSingle(string name) { return Convert.ToSingle(Value(name)); }
        public double GetDouble(string name) { return Convert.ToDouble(Value(name)); }
        public bool GetBoolean(string name) { return (bool)Value(name); }
        public DateTime GetDateTime(string name) { return (DateTime)Value(name); }
        public void Close() { _index = _features.Count; }
        public void Dispose() { Close(); }

        private object Value(string name)
        {
            if (!Current.Values.TryGetValue(name, out object value))
            {
                throw new Common.Exception("Property not found: " + name);
            }
            return value;
        }
    }
}
