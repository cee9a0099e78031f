// Stand-in for the geodata access API: OSGeo.FDO.Geometry (geometries and their positions).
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
}
