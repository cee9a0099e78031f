// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices drawing database, transactions and
// database events, held in memory and read from / written to the plain-text drawing file (DrawingFile.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);
    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject obj) { DBObject = obj; }
        public DBObject DBObject { get; }
    }

    public class ObjectErasedEventArgs : ObjectEventArgs
    {
        public ObjectErasedEventArgs(DBObject obj, bool erased) : base(obj) { Erased = erased; }
        public bool Erased { get; }
    }

    public class DatabaseIOEventArgs : EventArgs
    {
        public DatabaseIOEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    public enum DwgVersion
    {
        Current = 0
    }

    public enum FileOpenMode
    {
        OpenForReadAndAllShare = 0,
        OpenForReadAndReadShare = 1
    }

    public class AnnotationScale
    {
        public string Name { get; set; } = "1:1";

        /// <summary>Paper units per drawing unit, e.g. 0.002 for 1:500.</summary>
        public double Scale { get; set; } = 1.0;
    }

    /// <summary>
    /// The drawing: objects by handle, the named-object dictionary, the block table with model and
    /// paper space, and the table style dictionary.
    /// </summary>
    public class Database : IDisposable
    {
        private readonly SortedDictionary<long, DBObject> _objects = new SortedDictionary<long, DBObject>();
        private long _nextHandle = 1;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            var nod = new DBDictionary();
            AddObject(nod, null);
            NamedObjectsDictionaryId = nod.ObjectId;
            var blockTable = new BlockTable();
            AddObject(blockTable, null);
            BlockTableId = blockTable.ObjectId;
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var styles = new DBDictionary();
            nod.SetAt("ACAD_TABLESTYLE", styles);
            TableStyleDictionaryId = styles.ObjectId;
            Tablestyle = styles.SetAt("Standard", new TableStyle { Name = "Standard" });
            var layers = new LayerTable();
            AddObject(layers, null);
            LayerTableId = layers.ObjectId;
            layers.Add(new LayerTableRecord { Name = "0" });
            var linetypes = new LinetypeTable();
            AddObject(linetypes, null);
            LinetypeTableId = linetypes.ObjectId;
            linetypes.Add(new LinetypeTableRecord { Name = "Continuous" });
        }

        #region Properties

        public TransactionManager TransactionManager { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId TableStyleDictionaryId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }

        /// <summary>Model-space extents of the drawing's entities.</summary>
        public Geometry.Point3d Extmin => ModelSpaceExtents().MinPoint;
        public Geometry.Point3d Extmax => ModelSpaceExtents().MaxPoint;
        /// <summary>
        /// Paper-space extents are fixed at the origin in this stub, whatever paper space holds,
        /// whereas AutoCAD reports the drawing's paper-space extents.
        /// </summary>
        public Geometry.Point3d Pextmin => Geometry.Point3d.Origin;
        public Geometry.Point3d Pextmax => Geometry.Point3d.Origin;
        public ObjectId Tablestyle { get; set; }
        /// <summary>
        /// The current space is always model space and the paper-space viewport id is always null
        /// here, even with TileMode false, whereas AutoCAD follows the active space.
        /// </summary>
        public ObjectId CurrentSpaceId => ModelSpace.ObjectId;
        public ObjectId PaperSpaceVportId => ObjectId.Null;
        public bool TileMode { get; set; } = true;
        public AnnotationScale Cannoscale { get; set; } = new AnnotationScale();
        public string Filename { get; private set; } = "";

        /// <summary>The drawing an xref drawing is loaded into; its transactions open the xref's objects too.</summary>
        internal Database XrefHost { get; set; }

        /// <summary>The drawing's xrefs: the root node (this drawing) leads to one node per xref block (see XrefGraph.cs).</summary>
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
        {
            var root = new GraphNode();
            foreach (BlockTableRecord block in ((BlockTable)BlockTableId.Target).Records.Values.Where(b => b.IsFromExternalReference && !b.IsErased))
            {
                root.Outgoing.Add(new XrefGraphNode(block.ObjectId, block.GetXrefDatabase(false)));
            }
            return new XrefGraph(root);
        }

        internal BlockTableRecord ModelSpace => ((BlockTable)BlockTableId.Target).Records[BlockTableRecord.ModelSpace];
        internal IEnumerable<DBObject> Objects => _objects.Values;

        private Extents3d ModelSpaceExtents()
        {
            var e = new Extents3d();
            foreach (Entity ent in ModelSpace.Entities.Where(x => !x.IsErased)) e.AddExtents(ent.GeometricExtents);
            return e;
        }

        #endregion

        #region Events

        public event ObjectEventHandler ObjectAppended;
        public event ObjectEventHandler ObjectModified;
        public event ObjectErasedEventHandler ObjectErased;
        /// <summary>Raised when undo or redo brings an object back; there is no undo here.</summary>
        public event ObjectEventHandler ObjectReappended;
        public event DatabaseIOEventHandler BeginSave;

        internal void RaiseModified(DBObject obj) { ObjectModified?.Invoke(this, new ObjectEventArgs(obj)); }
        internal void RaiseErased(DBObject obj, bool erased) { ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj, erased)); }

        #endregion

        #region Objects

        /// <summary>Makes the object database-resident, with the next free handle unless it has one.</summary>
        internal ObjectId AddObject(DBObject obj, DBObject owner, long handle = 0)
        {
            if (obj.Database != null) return obj.ObjectId;
            if (handle == 0) handle = _nextHandle;
            if (_objects.ContainsKey(handle)) throw new Runtime.Exception(ErrorStatus.DuplicateKey, "Handle " + handle.ToString("X") + " is in use");
            _nextHandle = Math.Max(_nextHandle, handle + 1);
            obj.Handle = new Handle(handle);
            obj.Database = this;
            obj.OwnerId = owner == null ? ObjectId.Null : owner.ObjectId;
            _objects.Add(handle, obj);
            TransactionManager.TopTransaction?.NoteAdded(obj);
            obj.OnAddedToDatabase();
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            return obj.ObjectId;
        }

        /// <summary>Takes an object out of the drawing without an erase event (transaction abort).</summary>
        internal void RemoveObject(DBObject obj)
        {
            obj.IsErased = true;
            obj.DetachFromOwner();
            if (obj.OwnerId.Target != null && obj.OwnerId.Target.ExtensionDictionary == obj.ObjectId) obj.OwnerId.Target.ExtensionDictionary = ObjectId.Null;
        }

        public ObjectContextManager ObjectContextManager => new ObjectContextManager(this);
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Copies block definitions into the owner (this drawing's block table) of another drawing,
        /// by name, and entities into the owner block (e.g. the other drawing's model space).
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            Database target = id.Database;
            foreach (ObjectId source in identifiers)
            {
                if (source.Target is BlockTableRecord btr && !(cloning == DuplicateRecordCloning.Ignore && ((BlockTable)target.BlockTableId.Target).Has(btr.Name)))
                {
                    ObjectId copy = target.Insert(btr.Name, this, true, btr);
                    mapping.Add(source, copy);
                }
                else if (source.Target is Entity entity && id.Target is BlockTableRecord owner)
                {
                    mapping.Add(source, owner.AppendEntity(Copy(entity, this)));
                }
            }
        }

        /// <summary>
        /// Makes a block definition of the given name from copies of the source drawing's model-space
        /// entities (replacing one of that name), and returns its id.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            return Insert(blockName, dataBase, preserveSourceDatabase, dataBase.ModelSpace);
        }

        internal ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase, BlockTableRecord sourceBlock)
        {
            var blockTable = (BlockTable)BlockTableId.Target;
            if (blockTable.Has(blockName)) blockTable.Records[blockName].Erase();
            var block = new BlockTableRecord { Name = blockName };
            block.DynamicProperties.AddRange(sourceBlock.DynamicProperties.Select(p => p.Copy()));
            ObjectId id = blockTable.Add(block);
            foreach (Entity source in sourceBlock.Entities.Where(e => !e.IsErased))
            {
                block.AppendEntity(Copy(source, dataBase));
            }
            return id;
        }

        /// <summary>A new entity with the fields and layer of one of the source drawing's entities.</summary>
        private static Entity Copy(Entity source, Database dataBase)
        {
            var record = new DrawingRecord(source.GetType().Name, 0, dataBase);
            source.WriteFields(record);
            var copy = (Entity)Activator.CreateInstance(source.GetType(), true);
            copy.ReadFields(record);
            copy.Layer = source.Layer;
            return copy;
        }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            // createIfNotFound and identifier are ignored, so an unknown handle gives
            // ObjectId.Null, whereas AutoCAD makes an id for the handle when createIfNotFound is
            // true.
            return _objects.TryGetValue(objHandle.Value, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
        }

        #endregion

        #region Files

        /// <summary>Reads a drawing file (see DrawingFile) into this database.</summary>
        public void ReadDwgFile(string fileName, FileShare shareMode, bool allowCPConversion, string password)
        {
            ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, allowCPConversion, password);
        }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            Filename = Path.GetFullPath(fileName);
            // A missing file only sets Filename and leaves the database as built, whereas AutoCAD
            // throws eFileNotFound.
            if (File.Exists(fileName))
            {
                DrawingFile.Read(this, File.ReadAllLines(fileName));
            }
        }

        /// <summary>Raises BeginSave, then writes every object of the drawing, one a line.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            BeginSave?.Invoke(this, new DatabaseIOEventArgs(fileName));
            // The version argument is ignored, and the file written is this stub's plain-text
            // drawing file, not a DWG.
            File.WriteAllLines(fileName, DrawingFile.Write(this));
            Filename = Path.GetFullPath(fileName);
        }

        #endregion

        /// <summary>
        /// Dispose only sets IsDisposed, whereas AutoCAD frees the drawing's native database.
        /// </summary>
        public void Dispose() { IsDisposed = true; }
    }

    public enum DuplicateRecordCloning { NotApplicable = 0, Ignore = 1 }

    /// <summary>Source id to copy id, as a clone fills it.</summary>
    public class IdMapping : IEnumerable<KeyValuePair<ObjectId, ObjectId>>, IDisposable
    {
        private readonly Dictionary<ObjectId, ObjectId> _map = new Dictionary<ObjectId, ObjectId>();
        internal void Add(ObjectId source, ObjectId copy) { _map[source] = copy; }
        public IdPair this[ObjectId source] => new IdPair(source, _map[source]);
        public IEnumerator<KeyValuePair<ObjectId, ObjectId>> GetEnumerator() { return _map.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public struct IdPair
    {
        public IdPair(ObjectId key, ObjectId value) { Key = key; Value = value; }
        public ObjectId Key { get; }
        public ObjectId Value { get; }
    }

    public class TransactionManager
    {
        private readonly Database _db;
        private readonly Stack<Transaction> _stack = new Stack<Transaction>();

        internal TransactionManager(Database db) { _db = db; }

        public Transaction TopTransaction => _stack.Count == 0 ? _db.XrefHost?.TransactionManager.TopTransaction : _stack.Peek();

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (TopTransaction == null) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return TopTransaction.GetObject(id, mode, openErased);
        }

        /// <summary>
        /// This call is ignored in this stub, because AddObject ties each new object to the top
        /// transaction when it makes the object database-resident. AutoCAD needs this call before
        /// the transaction owns a new object.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        public OpenCloseTransaction StartOpenCloseTransaction()
        {
            var tr = new OpenCloseTransaction(_db, this);
            // The open-close transaction goes on the same stack as ordinary ones, so
            // TopTransaction returns it, whereas AutoCAD keeps an OpenCloseTransaction outside the
            // transaction manager's stack.
            _stack.Push(tr);
            return tr;
        }

        public Transaction StartTransaction()
        {
            var tr = new Transaction(_db, this);
            _stack.Push(tr);
            return tr;
        }

        internal void End(Transaction tr)
        {
            if (_stack.Count > 0 && _stack.Peek() == tr) _stack.Pop();
        }
    }

    /// <summary>
    /// Opens objects; on commit raises ObjectModified for each object opened for write. An abort
    /// (dispose without commit) takes the objects added in it back out; other changes stay.
    /// </summary>
    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(Database db, TransactionManager manager) : base(db, manager) { }
    }

    public class Transaction : IDisposable
    {
        private readonly Database _db;
        private readonly TransactionManager _manager;
        private readonly List<DBObject> _openedForWrite = new List<DBObject>();
        private readonly List<DBObject> _added = new List<DBObject>();
        private bool _ended;

        internal Transaction(Database db, TransactionManager manager) { _db = db; _manager = manager; }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            DBObject obj = id.Target;
            if (obj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) NoteWrite(obj);
            return obj;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            return GetObject(id, mode, openErased);
        }

        /// <summary>
        /// This call is ignored here in the same way as the TransactionManager version, whereas
        /// AutoCAD needs it for the transaction to own a newly created object.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }

        internal void NoteWrite(DBObject obj)
        {
            obj.IsWriteEnabled = true;
            if (!_openedForWrite.Contains(obj) && !_added.Contains(obj)) _openedForWrite.Add(obj);
        }

        internal void NoteAdded(DBObject obj)
        {
            obj.IsWriteEnabled = true;
            _added.Add(obj);
        }

        public void Commit()
        {
            if (_ended) return;
            _ended = true;
            _manager.End(this);
            Close();
            foreach (DBObject obj in _openedForWrite.Where(o => !o.IsErased).ToList())
            {
                _db.RaiseModified(obj);
            }
        }

        /// <summary>
        /// Abort only takes out the objects added in the transaction, whereas AutoCAD also undoes
        /// every change made to objects opened in it.
        /// </summary>
        public void Abort()
        {
            if (_ended) return;
            _ended = true;
            _manager.End(this);
            Close();
            foreach (DBObject obj in _added)
            {
                _db.RemoveObject(obj);
            }
        }

        private void Close()
        {
            foreach (DBObject obj in _openedForWrite.Concat(_added)) obj.IsWriteEnabled = false;
        }

        public void Dispose() { Abort(); }
    }
}
