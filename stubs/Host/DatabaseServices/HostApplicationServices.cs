// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices.HostApplicationServices (the working
// drawing and the product's registry root) and SymbolUtilityServices.
namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        public static HostApplicationServices Current { get; } = new HostApplicationServices();

        /// <summary>The active document's drawing.</summary>
        public static Database WorkingDatabase => ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database;

        public string MachineRegistryProductRootKey => @"Software\Host\Product";
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database database) { return database.ModelSpace.ObjectId; }
    }
}
