// Stand-in for the CAD host: namespaces of the host's API that the plug-ins import but call nothing
// from. Each holds one empty internal type so that the namespace exists.
namespace Autodesk.AutoCAD.PlottingServices { internal static class NamespacePlaceholder { } }
namespace Autodesk.Aec.Geometry { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.GraphicsSystem { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.Internal.ObjectBrowser { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.Windows.ToolPalette { internal static class NamespacePlaceholder { } }
namespace Autodesk.AecPropDataMgd { internal static class NamespacePlaceholder { } }
namespace Autodesk.AecBase { internal static class NamespacePlaceholder { } }
namespace Autodesk.AECC.Interop.Settings { internal static class NamespacePlaceholder { } }
namespace Autodesk.Aec.Modeling.DatabaseServices { internal static class NamespacePlaceholder { } }
namespace Autodesk.Aec.PropertyData.Services { internal static class NamespacePlaceholder { } }
namespace Autodesk.AEC.Interop.AecUi { internal static class NamespacePlaceholder { } }
namespace Autodesk.AEC.Interop.AecProperties { internal static class NamespacePlaceholder { } }
namespace Autodesk.AcMPolygonObj { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.LayerManager { internal static class NamespacePlaceholder { } }
namespace Autodesk.AutoCAD.Publishing { internal static class NamespacePlaceholder { } }
// Named by a using alias only.
namespace Autodesk.AEC.Interop.Aec { public enum DataType { } }
