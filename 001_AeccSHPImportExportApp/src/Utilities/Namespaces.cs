// Namespaces of the plug-in that its files import but that hold no class yet.
namespace AeccSHPImportExportApp.Workers { internal static class NamespacePlaceholder { } }
namespace AeccSHPImportExportApp.Controls.Charts { internal static class NamespacePlaceholder { } }
namespace AeccSHPImportExportApp.Placement { internal static class NamespacePlaceholder { } }
