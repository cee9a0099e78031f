// Stand-in for the CAD host: the map of Autodesk.Gis.Map.Platform (the current drawing's map and its
// spatial reference system). The stand-in's drawings carry no coordinate system, so the map has none.
namespace Autodesk.Gis.Map.Platform
{
    public class AcMapMap
    {
        public static AcMapMap GetCurrentMap()
        {
            return new AcMapMap();
        }

        /// <summary>The map's coordinate system as well-known text; empty when none is assigned.</summary>
        public string GetMapSRS()
        {
            return "";
        }
    }
}
