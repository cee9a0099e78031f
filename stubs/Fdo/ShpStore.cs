// Stand-in for the geodata access API: the SHP provider's file access, handed on to
// NetTopologySuite.IO.Esri.Shapefile (real .shp/.shx/.dbf files), and the FGF form of its geometries.
// A feature class is read with the identity property FeatId (the record number, not stored) and the
// geometry property Geometry; a polyline of one part is a line string. A DBF numeric column with
// decimals is a Decimal property, an integer one Int32 or Int64.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using OSGeo.FDO.Geometry;
using OSGeo.FDO.Schema;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace OSGeo.FDO
{
    internal class ShpFeature
    {
        public NtsGeometry Geometry { get; set; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
    }

    internal static class ShpStore
    {
        internal const string IdentityName = "FeatId";
        internal const string GeometryName = "Geometry";
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private static readonly FgfGeometryFactory Fgf = new FgfGeometryFactory();

        /// <summary>Writes an empty shapefile with the class's data properties (its identity is the record number).</summary>
        public static void Create(string path, FeatureClass featureClass)
        {
            DbfField[] fields = featureClass.Properties.OfType<DataPropertyDefinition>()
                .Where(p => !featureClass.IdentityProperties.Contains(p)).Select(ToField).ToArray();
            GeometricPropertyDefinition geometry = featureClass.GeometryProperty;
            bool isPoint = (geometry.GeometryTypes & (int)GeometricType.GeometricType_Point) != 0;
            // A surface class is written as a polyline file here, and HasMeasure is ignored; the
            // real SHP provider also writes polygon files.
            ShapeType type = isPoint
                ? (geometry.HasElevation ? ShapeType.PointZM : ShapeType.Point)
                : (geometry.HasElevation ? ShapeType.PolyLineZM : ShapeType.PolyLine);
            Shapefile.OpenWrite(path, new ShapefileWriterOptions(type, fields)).Dispose();
        }

        /// <summary>Rewrites the shapefile with its features and the given ones after them.</summary>
        public static void Append(string path, List<ShpFeature> features)
        {
            ShapefileWriterOptions options;
            List<ShpFeature> all;
            using (var reader = Shapefile.OpenRead(path))
            {
                options = new ShapefileWriterOptions(reader);
            }
            all = Read(path, out FeatureClass _);
            all.AddRange(features);
            using (var writer = Shapefile.OpenWrite(path, options))
            {
                foreach (ShpFeature feature in all)
                {
                    writer.Geometry = options.ShapeType.IsPolyLine() && feature.Geometry is LineString line
                        ? Factory.CreateMultiLineString(new[] { line })
                        : feature.Geometry;
                    for (int i = 0; i < writer.Fields.Count; i++)
                    {
                        DbfField field = writer.Fields[i];
                        feature.Values.TryGetValue(field.Name, out object value);
                        field.Value = value == null ? null : ToFieldValue(field, value);
                    }
                    writer.Write();
                }
            }
        }

        /// <summary>The features of a shapefile, with its class definition.</summary>
        public static List<ShpFeature> Read(string path, out FeatureClass featureClass)
        {
            featureClass = new FeatureClass(Path.GetFileNameWithoutExtension(path), "");
            var identity = new DataPropertyDefinition(IdentityName, "") { DataType = DataType.DataType_Int32 };
            featureClass.Properties.Add(identity);
            featureClass.IdentityProperties.Add(identity);
            ShapeType shapeType = Shapefile.GetShapeType(path);
            featureClass.GeometryProperty = new GeometricPropertyDefinition(GeometryName, "")
            {
                GeometryTypes = (int)(shapeType.IsPoint() ? GeometricType.GeometricType_Point : shapeType.IsPolygon() ? GeometricType.GeometricType_Surface : GeometricType.GeometricType_Curve),
                HasElevation = shapeType.HasZ(),
                HasMeasure = shapeType.HasM()
            };
            var features = new List<ShpFeature>();
            using (var reader = Shapefile.OpenRead(path))
            {
                for (int i = 0; i < reader.Fields.Count; i++)
                {
                    DbfField field = reader.Fields[i];
                    featureClass.Properties.Add(new DataPropertyDefinition(field.Name, "") { DataType = ToDataType(field), Length = field.Length, Precision = field.NumericScale });
                }
                featureClass.Properties.Add(featureClass.GeometryProperty);
                while (reader.Read())
                {
                    var feature = new ShpFeature { Geometry = reader.Geometry };
                    feature.Values[IdentityName] = features.Count + 1;
                    for (int i = 0; i < reader.Fields.Count; i++)
                    {
                        DbfField field = reader.Fields[i];
                        feature.Values[field.Name] = field.Value == null ? null : FromFieldValue(ToDataType(field), field.Value);
                    }
                    features.Add(feature);
                }
            }
            return features;
        }

        public static byte[] ToFgf(NtsGeometry geometry)
        {
            if (geometry is MultiLineString lines && lines.NumGeometries == 1)
            {
                geometry = lines.GetGeometryN(0);
            }
            DirectPositionImpl Position(Coordinate c) => new DirectPositionImpl(c.X, c.Y, c.Z);
            switch (geometry)
            {
                case NetTopologySuite.Geometries.Point point:
                    return Fgf.GetFgf(Fgf.CreatePoint(Position(point.Coordinate)));
                case LineString line:
                    var positions = new DirectPositionCollection();
                    foreach (Coordinate c in line.Coordinates) positions.Add(Position(c));
                    return Fgf.GetFgf(Fgf.CreateLineString(positions));
                // Polygons and lines of more than one part throw here, though Read declares
                // polygon files as surfaces; the real SHP provider returns them as FGF.
                default:
                    throw new Common.Exception("Geometry not supported: " + geometry?.GeometryType);
            }
        }

        public static NtsGeometry FromFgf(byte[] fgf)
        {
            switch (Fgf.CreateGeometryFromFgf(fgf))
            {
                case IPoint point:
                    return Factory.CreatePoint(new CoordinateZ(point.Position.X, point.Position.Y, point.Position.Z));
                case ILineString line:
                    return Factory.CreateLineString(line.Positions.Select(p => new CoordinateZ(p.X, p.Y, p.Z)).ToArray());
                default:
                    return null;
            }
        }

        private static DbfField ToField(DataPropertyDefinition property)
        {
            switch (property.DataType)
            {
                case DataType.DataType_Boolean: return DbfField.Create(property.Name, typeof(bool));
                case DataType.DataType_DateTime: return DbfField.Create(property.Name, typeof(DateTime));
                case DataType.DataType_Int16:
                case DataType.DataType_Int32: return new DbfNumericInt32Field(property.Name);
                case DataType.DataType_Int64: return new DbfNumericInt64Field(property.Name);
                case DataType.DataType_Decimal:
                case DataType.DataType_Double:
                case DataType.DataType_Single: return new DbfNumericDoubleField(property.Name, property.Length > 0 ? property.Length : 19, property.Precision > 0 ? property.Precision : 8);
                default: return new DbfCharacterField(property.Name, property.Length > 0 ? Math.Min(property.Length, 254) : 254);
            }
        }

        private static DataType ToDataType(DbfField field)
        {
            switch (field)
            {
                case DbfLogicalField _: return DataType.DataType_Boolean;
                case DbfDateField _: return DataType.DataType_DateTime;
                case DbfNumericInt32Field _: return DataType.DataType_Int32;
                case DbfNumericInt64Field _: return DataType.DataType_Int64;
                case DbfCharacterField _: return DataType.DataType_String;
                default: return DataType.DataType_Decimal;
            }
        }

        private static object FromFieldValue(DataType type, object value)
        {
            switch (type)
            {
                case DataType.DataType_Decimal: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case DataType.DataType_String: return ((string)value).TrimEnd();
                default: return value;
            }
        }

        private static object ToFieldValue(DbfField field, object value)
        {
            switch (field)
            {
                case DbfLogicalField _: return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case DbfDateField _: return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case DbfNumericInt32Field _: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case DbfNumericInt64Field _: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case DbfNumericDecimalField _: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                case DbfCharacterField _: return Convert.ToString(value, CultureInfo.InvariantCulture);
                default: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
