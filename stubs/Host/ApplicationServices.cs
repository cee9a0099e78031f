// Stand-in for the CAD host: Autodesk.AutoCAD.ApplicationServices (the application, its document
// collection and documents with their command and document events). Opening a drawing reads the
// plain-text drawing file; ExecuteCommand is the host's command loop for one command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName) { GlobalCommandName = globalCommandName; }
        public string GlobalCommandName { get; }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }

    public class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public string Name { get; }

        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;

        public DocumentLock LockDocument() { return new DocumentLock(); }

        /// <summary>
        /// Host side: runs one command as the host does, raising CommandWillStart, then CommandEnded
        /// unless the command throws (the exception is passed on).
        /// </summary>
        public void ExecuteCommand(string globalCommandName, Action command)
        {
            string name = globalCommandName.ToUpperInvariant();
            CommandWillStart?.Invoke(this, new CommandEventArgs(name));
            command();
            CommandEnded?.Invoke(this, new CommandEventArgs(name));
        }
    }

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        private Document _mdiActiveDocument;

        /// <summary>
        /// Setting it makes an open drawing the active one: DocumentToBeDeactivated for the one before,
        /// then DocumentActivated.
        /// </summary>
        public Document MdiActiveDocument
        {
            get { return _mdiActiveDocument; }
            set
            {
                if (_mdiActiveDocument != null) DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(_mdiActiveDocument));
                _mdiActiveDocument = value;
                DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }
        public int Count => _documents.Count;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentToBeDeactivated;
        /// <summary>Raised before a drawing closes (drawings stay open here).</summary>
        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        /// <summary>
        /// Host side: reads the drawing file (a missing file gives an empty drawing), makes it the
        /// active document and raises DocumentToBeDeactivated (for the one before), DocumentCreated
        /// and DocumentActivated.
        /// </summary>
        public Document Open(string fileName)
        {
            var db = new Database(true, false);
            db.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, false, "");
            var doc = new Document(db, Path.GetFullPath(fileName));
            if (MdiActiveDocument != null) DocumentToBeDeactivated?.Invoke(this, new DocumentCollectionEventArgs(MdiActiveDocument));
            _documents.Add(doc);
            _mdiActiveDocument = doc;
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            return doc;
        }

        /// <summary>The open document of a drawing; null for a drawing read without one.</summary>
        public Document GetDocument(Database database) { return _documents.Find(d => d.Database == database); }

        public IEnumerator GetEnumerator() { return _documents.GetEnumerator(); }
    }

    /// <summary>The application (the GUI half of the host's API).</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        /// <summary>Stands in for the host's help viewer: names the topic on the console.</summary>
        public static void InvokeHelp(string helpFile, string topic) { Console.WriteLine("[help] " + topic); }

        /// <summary>The host application's COM object.</summary>
        public static object AcadApplication { get; } = new Interop.AcadApplication();

        /// <summary>The drawing windows: one per open drawing.</summary>
        public static DocumentWindowCollection DocumentWindowCollection { get; } = new DocumentWindowCollection();
    }

    public class DocumentWindowCollection
    {
        public int Count => Core.Application.DocumentManager.Count;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    /// <summary>The application (the core half of the host's API).</summary>
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static bool? ShowModalWindow(System.Windows.Window formToShow) { return formToShow.ShowDialog(); }

        /// <summary>The owner and whether the size and position are kept are the host's choice; the window shows modally.</summary>
        public static bool? ShowModalWindow(System.Windows.Window owner, System.Windows.Window formToShow, bool persistSizeAndPosition) { return formToShow.ShowDialog(); }

        /// <summary>The host's main window (the owner of its dialogs).</summary>
        public static Windows.Window MainWindow { get; } = new Windows.Window();

        /// <summary>Nothing is drawn here, so there is nothing to redraw.</summary>
        public static void UpdateScreen() { }
        private static readonly Dictionary<string, object> _systemVariables = new Dictionary<string, object>();

        /// <summary>The system variables the plug-ins set.</summary>
        public static void SetSystemVariable(string name, object value) { _systemVariables[name.ToUpperInvariant()] = value; }

        /// <summary>The system variables the plug-ins read (CVPORT: the model-space viewport, 2; ROLLOVERTIPS: rollover
        /// tooltips, on at start; CMDACTIVE: no command active under the cursor, 0;
        /// PSTYLEMODE: colour-dependent plot styles, 1).</summary>
        public static object GetSystemVariable(string name)
        {
            if (_systemVariables.TryGetValue(name.ToUpperInvariant(), out object value)) return value;
            switch (name.ToUpperInvariant())
            {
                case "CVPORT": return (short)2;
                case "ROLLOVERTIPS": return (short)1;
                case "CMDACTIVE": return (short)0;
                case "PSTYLEMODE": return (short)1;
                default: throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, name);
            }
        }
    }
}
