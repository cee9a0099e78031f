// Stand-in for the geodata access API: OSGeo.FDO.Geometry (geometries, their positions and the
// factory that turns them into and out of FGF bytes: type, then x y z per position; a missing Z is NaN).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OSGeo.FDO.Geometry
{
    public interface IDirectPosition
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    public interface IGeometry
    {
    }

    public interface IPoint : IGeometry
    {
        IDirectPosition Position { get; }
    }

    public interface ILineString : IGeometry
    {
        DirectPositionCollection Positions { get; }
    }

    public class DirectPositionImpl : IDirectPosition
    {
        public DirectPositionImpl(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class DirectPositionCollection : IEnumerable<IDirectPosition>
    {
        private readonly List<IDirectPosition> _positions = new List<IDirectPosition>();

        public int Count => _positions.Count;

        public void Add(IDirectPosition position)
        {
            _positions.Add(position);
        }

        public IEnumerator<IDirectPosition> GetEnumerator() { return _positions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class LineStringCollection : List<ILineString>
    {
    }

    internal class PointImpl : IPoint
    {
        public IDirectPosition Position { get; set; }
    }

    internal class LineStringImpl : ILineString
    {
        public DirectPositionCollection Positions { get; } = new DirectPositionCollection();
    }

    public class FgfGeometryFactory
    {
        internal const int PointType = 1;
        internal const int LineStringType = 2;

        public IPoint CreatePoint(IDirectPosition position)
        {
            return new PointImpl { Position = position };
        }

        public ILineString CreateLineString(DirectPositionCollection positions)
        {
            var line = new LineStringImpl();
            foreach (IDirectPosition position in positions) line.Positions.Add(position);
            return line;
        }

        /// <summary>
        /// The bytes here are the type word, then the count for a line, then three doubles per
        /// position. FGF as FDO writes it also has a dimensionality word after the type, and holds
        /// only the ordinates that dimensionality names. So these bytes do not match real FGF.
        /// </summary>
        public byte[] GetFgf(IGeometry geometry)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                List<IDirectPosition> positions;
                if (geometry is IPoint point)
                {
                    writer.Write(PointType);
                    positions = new List<IDirectPosition> { point.Position };
                }
                else if (geometry is ILineString line)
                {
                    writer.Write(LineStringType);
                    writer.Write(line.Positions.Count);
                    positions = line.Positions.ToList();
                }
                else
                {
                    throw new Common.Exception("Geometry not supported: " + geometry);
                }
                foreach (IDirectPosition position in positions)
                {
                    writer.Write(position.X);
                    writer.Write(position.Y);
                    writer.Write(position.Z);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        public IGeometry CreateGeometryFromFgf(byte[] fgf)
        {
            using (var reader = new BinaryReader(new MemoryStream(fgf)))
            {
                int type = reader.ReadInt32();
                // Any type word other than the point's is read as a line string here. FDO's
                // factory reads each FGF geometry type.
                if (type == PointType)
                {
                    return CreatePoint(ReadPosition(reader));
                }
                var line = new LineStringImpl();
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++) line.Positions.Add(ReadPosition(reader));
                return line;
            }
        }

        private static IDirectPosition ReadPosition(BinaryReader reader)
        {
            return new DirectPositionImpl(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
        }
    }
}
