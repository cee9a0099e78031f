// Stand-in for the CAD host: namespaces of the host's API that the plug-ins import but call nothing
// from. Each holds one empty internal type so that the namespace exists.
namespace Autodesk.AutoCAD.Colors { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.PlottingServices { internal static class NamespacePlaceholder { } }
namespace Autodesk.Aec.Geometry { internal static class NamespacePlaceholder { } }
namespace Autodesk.Civil.DatabaseServices.Styles { internal static class NamespacePlaceholder { } }
