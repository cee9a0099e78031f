// Stand-in for the geodata access API: OSGeo.FDO.Schema (the data types of feature properties).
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
}
