// Stand-in for the CAD host: the COM interop of the application (Autodesk.AutoCAD.Interop), of the
// civil land and survey applications (Autodesk.AECC.Interop.UiLand, UiSurvey, Land), and the host's
// module loader (Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker). An application object is
// tied to the running host by Init; its active document is the host's active document.
using System.Collections.Specialized;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Interop
{
    /// <summary>The host application's COM object (Application.AcadApplication).</summary>
    public class AcadApplication
    {
        internal Document ActiveDocument => AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
    }
}

namespace Autodesk.AECC.Interop.Land
{
    public interface IAeccDatabase { }

    /// <summary>The civil database of one drawing.</summary>
    internal partial class AeccDatabase : IAeccDatabase
    {
        internal AeccDatabase(AutoCAD.DatabaseServices.Database database) { Database = database; }
        internal AutoCAD.DatabaseServices.Database Database { get; }
    }
}

namespace Autodesk.AECC.Interop.UiLand
{
    using Autodesk.AECC.Interop.Land;
    using Autodesk.AutoCAD.Interop;

    public interface IAeccDocument
    {
        object Database { get; }
    }

    public interface IAeccApplication
    {
        object ActiveDocument { get; }
    }

    /// <summary>One drawing as the land and survey applications see it.</summary>
    internal class AeccDocument : IAeccDocument, UiSurvey.AeccSurveyDocument
    {
        private readonly Document _document;
        internal AeccDocument(Document document) { _document = document; }
        public object Database => new AeccDatabase(_document.Database);
    }

    public class AeccApplicationClass : IAeccApplication
    {
        private AcadApplication _acad;

        public void Init(AcadApplication acadApplication) { _acad = acadApplication; }

        /// <summary>The host's active document, or null when none is open or Init was not called.</summary>
        public object ActiveDocument => _acad?.ActiveDocument == null ? null : new AeccDocument(_acad.ActiveDocument);
    }
}

namespace Autodesk.AECC.Interop.UiSurvey
{
    using Autodesk.AECC.Interop.UiLand;
    using Autodesk.AutoCAD.Interop;

    public interface IAeccSurveyDocument { }

    public interface IAeccSurveyApplication
    {
        AeccSurveyDocument ActiveDocument { get; }
    }

    /// <summary>The survey application; its class id is the one the plug-ins create it by.</summary>
    [System.Runtime.InteropServices.Guid("E9390005-008B-4186-8DF9-3D5372B7DC57")]
    public class AeccSurveyApplicationClass : AeccSurveyApplication
    {
        private AcadApplication _acad;

        public void Init(AcadApplication acadApplication) { _acad = acadApplication; }

        /// <summary>The host's active document, or null when none is open or Init was not called.</summary>
        public AeccSurveyDocument ActiveDocument => _acad?.ActiveDocument == null ? null : new AeccDocument(_acad.ActiveDocument);
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    /// <summary>The host's loader of compiled modules: keeps the names of the modules loaded.</summary>
    public class DynamicLinker
    {
        private readonly StringCollection _modules = new StringCollection();

        public StringCollection GetLoadedModules()
        {
            var modules = new StringCollection();
            foreach (string module in _modules) modules.Add(module);
            return modules;
        }

        public void LoadModule(string fileName, bool printIt, bool asCmd)
        {
            if (!_modules.Contains(fileName)) _modules.Add(fileName);
        }
    }
}
