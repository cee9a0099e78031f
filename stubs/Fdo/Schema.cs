// Stand-in for the geodata access API: OSGeo.FDO.Schema (feature schemas, classes and their data
// and geometric property definitions, and the data types of feature properties).
using System.Collections.Generic;

namespace OSGeo.FDO.Schema
{
    public enum DataType
    {
        DataType_Boolean,
        DataType_Byte,
        DataType_DateTime,
        DataType_Decimal,
        DataType_Double,
        DataType_Int16,
        DataType_Int32,
        DataType_Int64,
        DataType_Single,
        DataType_String,
        DataType_BLOB,
        DataType_CLOB
    }

    public enum GeometricType
    {
        GeometricType_Point = 1,
        GeometricType_Curve = 2,
        GeometricType_Surface = 4
    }

    public abstract class PropertyDefinition
    {
        /// <summary>
        /// Here, as in ClassDefinition and FeatureSchema, the description is dropped. FDO schema
        /// elements keep it in their Description property.
        /// </summary>
        protected PropertyDefinition(string name, string description)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DataPropertyDefinition : PropertyDefinition
    {
        public DataPropertyDefinition(string name, string description) : base(name, description)
        {
        }

        public DataType DataType { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
    }

    public class GeometricPropertyDefinition : PropertyDefinition
    {
        public GeometricPropertyDefinition(string name, string description) : base(name, description)
        {
        }

        public int GeometryTypes { get; set; }
        public bool HasElevation { get; set; }
        public bool HasMeasure { get; set; }
    }

    public class PropertyDefinitionCollection : List<PropertyDefinition>
    {
    }

    public class DataPropertyDefinitionCollection : List<DataPropertyDefinition>
    {
    }

    public class ClassDefinition
    {
        public ClassDefinition(string name, string description)
        {
            Name = name;
        }

        public string Name { get; }
        public PropertyDefinitionCollection Properties { get; } = new PropertyDefinitionCollection();
        public DataPropertyDefinitionCollection IdentityProperties { get; } = new DataPropertyDefinitionCollection();
    }

    public class FeatureClass : ClassDefinition
    {
        public FeatureClass(string name, string description) : base(name, description)
        {
        }

        public GeometricPropertyDefinition GeometryProperty { get; set; }
    }

    public class ClassCollection : List<ClassDefinition>
    {
    }

    public class FeatureSchema
    {
        public FeatureSchema(string name, string description)
        {
            Name = name;
        }

        public string Name { get; }
        public ClassCollection Classes { get; } = new ClassCollection();
    }
}
