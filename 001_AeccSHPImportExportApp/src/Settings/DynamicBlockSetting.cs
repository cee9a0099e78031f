/*
 * Holds one row of the dynamic block settings: a query over SHP attributes, the dynamic block
 * mapping chosen for it, and the list of block mappings the user can pick from. The list is
 * rebuilt from the drawing's block references and merged with the mapping saved in the settings
 * XML. Entered values survive for properties that still exist. Blocks can also come from another
 * DWG file: they are read into a side database and either copied into the active drawing at once
 * or remembered by path and inserted later by the InsertBlockIntoDrawing command. The query text
 * is parsed lazily into LINQ text and attribute types, which stay cached until the query changes.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Serialization;

#pragma warning disable 612, 618
#pragma warning disable 108
namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// Members marked XmlIgnore are left out of XML serialization and are rebuilt at run time from
    /// the drawing and the SHP attributes; Query, DynBlkMappingString and DynBlockMappingsInfo are
    /// the persisted state.
    /// </summary>
    public class DynamicBlockSetting : BaseViewModel
    {
        #region fields
        /// <summary>
        /// Sentinel value: passed to GetDwgDatabase in place of a file path, it selects the host's
        /// working database instead of reading a file.
        /// </summary>
        public const string HostDatabaseString = "HostDatabaseString";
        private string _query;
        private string _DynBlkMappingString;
        /// <summary>
        /// The mapping selected for this row; after loading it carries the saved values that
        /// CombineDrawingDataAndSavedData merges into the drawing's mapping with the same block
        /// name.
        /// </summary>
        private DynamicBlockMappings _dynBlockMappingsInfo;
        /// <summary>
        /// _linqQuery and _searchNames are caches filled together by UpdateSearchNames; null means
        /// not built yet.
        /// </summary>
        private string _linqQuery;
        private Dictionary<string, Type> _searchNames;
        private DynamicBlockSetting _prevValues;
        #endregion
        #region properties
        public string Query
        {
            get => _query;
            set
            {
                SetProperty(ref _query, value);
                // Both caches are dropped on every assignment, so the next read of LinqQuery or
                // SearchNames parses the new text.
                _linqQuery = null;
                _searchNames = null;
            }
        }

        public string DynBlkMappingString
        {
            get => _DynBlkMappingString;
            set
            {
                SetProperty(ref _DynBlkMappingString, value);
            }
        }

        public DynamicBlockMappings DynBlockMappingsInfo
        {
            get => _dynBlockMappingsInfo;
            set
            {
                SetProperty(ref _dynBlockMappingsInfo, value);
            }
        }

        [XmlIgnore]
        public bool IsForBlockImport { get; set; }
        [XmlIgnore]
        public List<SHPAttribute> SHPProperties { get; set; }
        [XmlIgnore]
        public ObservableCollection<DynamicBlockMappings> DwgDynamicBlockMappings { get; set; }

        /// <summary>
        /// Built lazily from Query on first read. Setting Query clears the cached value, so the
        /// next read rebuilds it from the new query.
        /// </summary>
        [XmlIgnore]
        public string LinqQuery
        {
            get
            {
                // If the query parses to no items, _linqQuery is still null after
                // UpdateSearchNames, so every read parses again and returns null.
                if (_linqQuery == null)
                {
                    UpdateSearchNames();
                }

                return _linqQuery;
            }
        }

        [XmlIgnore]
        public Dictionary<string, Type> SearchNames
        {
            get
            {
                // After a parse failure this returns an empty dictionary, not null, because
                // UpdateSearchNames sets one in its catch block.
                if (_searchNames == null)
                {
                    UpdateSearchNames();
                }

                return _searchNames;
            }
        }

        /// <summary>
        /// Requires parent._parent._parent to be a PointSettings; any other object leaves
        /// pointSettings null and the next line throws. A new row has no saved mapping, so the
        /// closing CombineDrawingDataAndSavedData call lists the drawing's blocks sorted by name
        /// and selects the first.
        /// </summary>
        public DynamicBlockSetting(DynamicBlockSettings parent, DrawingSettings dwgSettings) : base(parent)
        {
            PrevValues = new DynamicBlockSetting();

            IsForBlockImport = false;

            PointSettings pointSettings = parent._parent._parent as PointSettings;
            // With no SHP file read yet, SHPProperties stays null until DynamicBlockSettings
            // pushes attributes to every row after a file is opened.
            if (pointSettings.ShpAtts != null)
            {
                SHPProperties = pointSettings.ShpAtts.SHPAttributes;
            }

            // Assigned through the setter so the LINQ and name caches start empty.
            Query = "*";

            var dynSettings = parent._parent;

            if (DwgDynamicBlockMappings == null)
            {
                DwgDynamicBlockMappings = new ObservableCollection<DynamicBlockMappings>();
            }

            foreach (var dynBlkMapping in DwgDynamicBlockMappings)
            {
                dynBlkMapping._parent = this;
            }
            CombineDrawingDataAndSavedData(dwgSettings);
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one sets no parent, query,
        /// SHP properties or mappings, and it is also what PrevValues creates on demand.
        /// </summary>
        public DynamicBlockSetting() : base(null)
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// Never returns null: a read with nothing stored creates and keeps an empty, parentless
        /// DynamicBlockSetting.
        /// </summary>
        [XmlIgnore]
        public DynamicBlockSetting PrevValues
        {
            get
            {
                if (_prevValues == null)
                {
                    _prevValues = new DynamicBlockSetting();
                }

                return _prevValues;
            }
            set
            {
                _prevValues = value;
            }
        }

        /// <summary>
        /// Uses the drawing's BlockRefItems; a null list makes the Select in the overload throw
        /// ArgumentNullException.
        /// </summary>
        public void CombineDrawingDataAndSavedData(DrawingSettings dwgSettings)
        {
            CombineDrawingDataAndSavedData(dwgSettings.BlockRefItems);
        }

        /// <summary>
        /// Rebuilds DwgDynamicBlockMappings with one mapping per block reference item, then
        /// reconciles the saved selection. A drawing block with the same BlockName takes over the
        /// saved values, matched on AttributeName and DynSettingType, and becomes the selection; a
        /// saved block absent from the drawing is added as is. Example: drawing properties A and B,
        /// saved B and C: B gets the saved UseEnteredValue and Value, C is appended, giving A, B,
        /// C. Both branches end with the list sorted by BlockName.
        /// </summary>
        public void CombineDrawingDataAndSavedData(List<BlockReferenceItem> blockRefItems)
        {
            DwgDynamicBlockMappings = new ObservableCollection<DynamicBlockMappings>(
                blockRefItems.Select((BlockReferenceItem b) => { return new DynamicBlockMappings(this, b); })
            );

            if (DynBlockMappingsInfo != null)
            {
                //We need to find the DynamicBlockMapping with the same name as the one we saved in the file.
                //If so, we copy the User's settings to it.
                DynamicBlockMappings dynBlockMappingSaved =
                    DwgDynamicBlockMappings.Where(
                        (DynamicBlockMappings b) => { return b.BlockName == DynBlockMappingsInfo.BlockName; })
                        .FirstOrDefault();
                if (dynBlockMappingSaved != null)
                {
                    // Records the saved mappings that matched, so the second loop appends only
                    // unmatched ones; the test uses Contains on DynamicBlockMapping objects.
                    var dynBlkMappingFound = new List<DynamicBlockMapping>();
                    //Copy the user settings back to the DynamicBlockMappings just loaded.
                    foreach (var dynBlockMapping in dynBlockMappingSaved.DynBlockMappings)
                    {
                        DynamicBlockMapping dynBlkMap;
                        if (DynBlockMappingsInfo.HasProperty(dynBlockMapping.AttributeName, dynBlockMapping.DynSettingType, out dynBlkMap))
                        {
                            dynBlockMapping.UseEnteredValue = dynBlkMap.UseEnteredValue;
                            dynBlockMapping.Value = dynBlkMap.Value;

                            dynBlkMappingFound.Add(dynBlkMap);
                        }
                    }

                    //Now we append dynamic block mappings not found in the one just loaded.
                    foreach (var dynBlkMap in DynBlockMappingsInfo.DynBlockMappings.Where((DynamicBlockMapping b) => { return !dynBlkMappingFound.Contains(b); }).ToList())
                    {
                        dynBlockMappingSaved.DynBlockMappings.Add(dynBlkMap);
                    }

                    // The drawing's mapping replaces the deserialized one, so the selection is an
                    // entry of DwgDynamicBlockMappings.
                    DynBlockMappingsInfo = dynBlockMappingSaved;
                }
                else
                {
                    // The saved block has no counterpart among the drawing's block references, so
                    // it is added to keep it selectable.
                    DwgDynamicBlockMappings.Add(DynBlockMappingsInfo);
                }

                // A new sorted collection is assigned, so the order does not depend on the order
                // of the drawing's block references.
                DwgDynamicBlockMappings = new ObservableCollection<DynamicBlockMappings>(
                DwgDynamicBlockMappings.Select((DynamicBlockMappings b) => { return b; }).OrderBy((DynamicBlockMappings x) => { return x.BlockName; }));
            }
            else
            {
                DwgDynamicBlockMappings = new ObservableCollection<DynamicBlockMappings>(
                    DwgDynamicBlockMappings.Select((DynamicBlockMappings b) => { return b; }).OrderBy((DynamicBlockMappings x) => { return x.BlockName; }));
                // Selects the first block alphabetically when nothing was saved, and none when the
                // drawing has no block references.
                DynBlockMappingsInfo = DwgDynamicBlockMappings.FirstOrDefault();
            }
        }

        #region Insert Block
        private ICommand _insertBlockIntoDrawing;
        public ICommand InsertBlockIntoDrawing
        {
            get
            {
                if (_insertBlockIntoDrawing == null)
                {
                    _insertBlockIntoDrawing = new RelayCommand(param => OnInsertBlockIntoDrawing());
                }

                return _insertBlockIntoDrawing;
            }
        }

        /// <summary>
        /// Inserts a block into the current DWG.
        /// </summary>
        private void OnInsertBlockIntoDrawing()
        {
            try
            {
                //This is only for when the DynamicBlockSetting is for importing a DWG block
                //We do not know this dwg exists in the current drawing, and we want to add it to the list
                //after inserting the block into the drawing.
                if (InsertBlockIntoDWG())
                {
                    // Runs only on success; after a failure InsertBlockIntoDWG has already shown
                    // its message box and the mapping keeps its path.
                    DynBlockMappingsInfo.BlockPath = null;
                    DynBlockMappingsInfo.IsBlockInDrawing = true;
                }
            }
            catch (System.Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnInsertBlockIntoDrawing", ex.Message);
            }
        }
        #endregion

        #region Import block

        private ICommand _importBlock;
        public ICommand ImportBlock
        {
            get
            {
                if (_importBlock == null)
                {
                    _importBlock = new RelayCommand(param => OnImportBlock());
                }

                return _importBlock;
            }
        }

        private void OnImportBlock()
        {
            try
            {
                string dwgFilePath = C3DRUtilities.GetDrawingLocation();
                // A null or empty path from GetDrawingLocation leaves everything unchanged.
                if (!string.IsNullOrEmpty(dwgFilePath))
                {
                    var dynBlkImport = new DynamicBlockImport();
                    dynBlkImport.BlockPath = dwgFilePath;

                    // Database(false, true) creates an empty database with no document; it is
                    // disposed at the end of the using block, before the window opens, so the
                    // window works only with the BlockReferenceItem list taken from it.
                    using (Database db = new Database(false, true))
                    {
                        db.ReadDwgFile(dynBlkImport.BlockPath, FileShare.Read, true, "");

                        List<BlockReferenceItem> blockRefItems =
                            db.GetBlockReferences(false);

                        // Fills the import's own setting from the file's block references, not
                        // this row's list.
                        dynBlkImport.DynBlockSetting.CombineDrawingDataAndSavedData(blockRefItems);
                    }

                    //Create an instance of the window
                    DynamicBlockInsertBlockWindow window =
                        new DynamicBlockInsertBlockWindow(dynBlkImport);

                    //Open the window modally.
                    if (WindowUtility.ShowModalWindow(window))
                    {
                        DynamicBlockMappings newMapping = null;
                        //Either insert the block into the drawing now, or keep a reference
                        //to the block file in the list of blocks.
                        if (dynBlkImport.ShouldInsertBlock)
                        {
                            // Passing a null newMapping lets the private overload create the
                            // mapping from the import's selection.
                            InsertBlockIntoDWG(dynBlkImport, ref newMapping);
                        }
                        else
                        {
                            // Not inserted: the copy keeps the file path and IsBlockInDrawing
                            // false, so InsertBlockIntoDrawing can later insert it by reading
                            // BlockPath.
                            newMapping = dynBlkImport.DynBlockSetting.DynBlockMappingsInfo.CopyTo();
                            newMapping.IsBlockInDrawing = false;
                            newMapping.BlockPath = dynBlkImport.BlockPath;
                            newMapping.ShouldImportDWGAsBlock = dynBlkImport.ShouldImportDWGAsBlock;
                            newMapping.IconPreview = dynBlkImport.DynBlockSetting.DynBlockMappingsInfo.IconPreview;
                        }

                        // The mapping is added even when one with the same BlockName is already
                        // listed, then selected, and the list is re-sorted by BlockName.
                        DwgDynamicBlockMappings.Add(newMapping);
                        DynBlockMappingsInfo = newMapping;

                        DwgDynamicBlockMappings = new ObservableCollection<DynamicBlockMappings>(
                            DwgDynamicBlockMappings.Select((DynamicBlockMappings d) => { return d; }).OrderBy((DynamicBlockMappings x) => { return x.BlockName; }).ToList());
                    }                                        
                }
            }
            catch (System.Exception ex)
            {
                // An exception whose message is eFileSharingViolation gets a warning box in
                // addition to the log entry.
                if (ex.Message == "eFileSharingViolation")
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.Drawing_already_open, Properties.Resources.Autodesk_Civil_3D, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                }
                C3DRUtilities.WriteErrorMessage("OnImportBlock", ex.Message);
            }

            return;
        }

        /// <summary>
        /// Insert block from the DynamicBlockImport file
        /// </summary>
        /// <param name="dynBlkImport"></param>
        private void InsertBlockIntoDWG(DynamicBlockImport dynBlkImport,
            ref DynamicBlockMappings dynBlkMappingNew)
        {
            //Check whether the whole drawing is imported as a block
            if (dynBlkImport.ShouldImportDWGAsBlock)
            {
                // The active document's database is the one that receives the inserted block.
                Database sourceDb = Application.DocumentManager.MdiActiveDocument.Database;

                if (dynBlkMappingNew == null)
                {
                    dynBlkMappingNew = dynBlkImport.DynBlockSetting.DynBlockMappingsInfo.CopyTo();
                    dynBlkMappingNew._parent = this;
                }
                // Example: a path ending in Tree.dwg gives the block name Tree.
                dynBlkMappingNew.BlockName = Path.GetFileNameWithoutExtension(dynBlkImport.BlockPath);
                bool shouldDispose = false;
                Database dwgDatabase = GetDwgDatabase(out shouldDispose, dynBlkImport.BlockPath);
                if (dwgDatabase != null)
                {
                    try
                    {
                        // Database.Insert with preserveSourceDatabase false builds a block
                        // definition with this name from the whole source database.
                        sourceDb.Insert(dynBlkMappingNew.BlockName, dwgDatabase, false);
                    }
                    catch (System.Exception exc)
                    {
                        throw exc;
                    }
                    finally
                    {
                        // Only databases read from a file are disposed; the host working database
                        // returned for HostDatabaseString stays open.
                        if (shouldDispose && !dwgDatabase.IsDisposed)
                        {
                            dwgDatabase.Dispose();
                        }
                    }
                }
            }
            else
            {
                bool shouldDispose = false;
                Database dwgDatabase = GetDwgDatabase(out shouldDispose, dynBlkImport.BlockPath);
                if (dwgDatabase != null)
                {
                    try
                    {
                        // In this mode the mapping is always recreated from the import's
                        // selection, replacing any value passed in.
                        dynBlkMappingNew = dynBlkImport.DynBlockSetting.DynBlockMappingsInfo.CopyTo();
                        dynBlkMappingNew._parent = this;

                        IdMapping idMap = new IdMapping();
                        ObjectIdCollection blkRecIds = new ObjectIdCollection();
                        //Get the block record and add it to the IdMap so we can insert into the current drawing.
                        ObjectId blkDefId = dwgDatabase.GetBlockTableRecordObjectId(dynBlkMappingNew.BlockName);

                        //If this block was found in the source drawing.
                        if (!blkDefId.IsNull)
                        {
                            blkRecIds.Add(blkDefId);

                            Database db = Application.DocumentManager.MdiActiveDocument.Database;
                            // WblockCloneObjects copies the block definition and the objects it
                            // references into the active drawing's block table;
                            // DuplicateRecordCloning.Ignore keeps an existing definition with the
                            // same name, so a block already in the drawing is not replaced.
                            dwgDatabase.WblockCloneObjects(blkRecIds, db.BlockTableId,
                                    idMap, DuplicateRecordCloning.Ignore, false);
                        }
                    }
                    catch (System.Exception exc)
                    {
                        throw exc;
                    }
                    finally
                    {
                        if (shouldDispose && !dwgDatabase.IsDisposed)
                        {
                            dwgDatabase.Dispose();
                        }
                    }
                }
            }

            dynBlkMappingNew.BlockPath = null;
            dynBlkMappingNew.IsBlockInDrawing = true;
        }

        /// <summary>
        /// Inserts the selected mapping's block from its BlockPath file into the active drawing,
        /// with the same two modes as the private overload, but always reading the file itself.
        /// Errors are shown in a message box and return false; a block name not found in the file
        /// clones nothing and still returns true.
        /// </summary>
        public bool InsertBlockIntoDWG()
        {
            try
            {
                //Check whether the whole drawing is imported as a block
                if (DynBlockMappingsInfo.ShouldImportDWGAsBlock)
                {
                    Database sourceDb = Application.DocumentManager.MdiActiveDocument.Database;

                    // The selected mapping is renamed after the file before inserting, so it and
                    // the new drawing block share that name.
                    DynBlockMappingsInfo.BlockName = Path.GetFileNameWithoutExtension(DynBlockMappingsInfo.BlockPath);

                    using (Database db = new Database(false, true))
                    {
                        db.ReadDwgFile(DynBlockMappingsInfo.BlockPath, FileShare.Read, true, "");
                        sourceDb.Insert(DynBlockMappingsInfo.BlockName, db, false);
                    }
                }
                else
                {
                    IdMapping idMap = new IdMapping();
                    ObjectIdCollection blkRecIds = new ObjectIdCollection();
                    using (Database dwgDatabase = new Database(false, true))
                    {
                        dwgDatabase.ReadDwgFile(DynBlockMappingsInfo.BlockPath, FileShare.Read, true, "");
                        //Get the block record and add it to the IdMap so we can insert into the current drawing.
                        ObjectId blkDefId = dwgDatabase.GetBlockTableRecordObjectId(DynBlockMappingsInfo.BlockName);

                        //If this block was found in the source drawing.
                        if (!blkDefId.IsNull)
                        {
                            blkRecIds.Add(blkDefId);

                            Database db = Application.DocumentManager.MdiActiveDocument.Database;
                            dwgDatabase.WblockCloneObjects(blkRecIds, db.BlockTableId,
                                    idMap, DuplicateRecordCloning.Ignore, false);
                        }
                    }                    
                }

                return true;
            }
            catch (Exception exc)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.Error_Inserting_Block_ + exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the database required to extract the dwg db from.
        /// This would be the host dwg, if the dwgDatabaseLocation parameter is 
        /// <see cref="HostDatabaseString"/>, otherwise it would be a new database created
        /// from the dwg file.
        /// A user can choose a dwg file to import from, or the flag can indicate the HostDatabaseString
        /// </summary>
        /// <param name="shouldDisposeDb"></param>
        /// <param name="dwgDatabaseLocation"></param>
        /// <returns></returns>
        public Database GetDwgDatabase(out bool shouldDisposeDb, string dwgDatabaseLocation)
        {
            Database dwgDatabase;
            try
            {
                //We want to use the current drawing's database
                if (dwgDatabaseLocation == HostDatabaseString)
                {
                    dwgDatabase = HostApplicationServices.WorkingDatabase;
                    shouldDisposeDb = false;
                }
                else
                {
                    dwgDatabase = new Database(false, true);
                    dwgDatabase.ReadDwgFile(dwgDatabaseLocation, System.IO.FileShare.Read, true, "");
                    shouldDisposeDb = true;
                }
                return dwgDatabase;
            }
            catch (System.Exception exc)
            {
                // Any failure, such as an unreadable file, returns null with shouldDisposeDb
                // false, so callers skip the insertion and dispose nothing.
                shouldDisposeDb = false;
                return null;
            }
        }

        #endregion Import block

        /// <summary>
        /// Parses Query into QueryItems, maps each item's attribute name to its query object type,
        /// and appends each item's LINQ text to _linqQuery in order. It only runs when a cache is
        /// null, and Query's setter nulls both, so += starts from null, which string concatenation
        /// treats as empty.
        /// </summary>
        void UpdateSearchNames()
        {
            try
            {
                List<QueryItem> queryItems = new List<QueryItem>();
                bool didntCompleteQuery;
                queryItems = QueryItemBase.GetQueryItemsFromString(Query, out didntCompleteQuery).ToList();

                _searchNames = new Dictionary<string, Type>();
                // The indexer overwrites, so for a repeated attribute name the type of the last
                // item is kept.
                foreach (QueryItem qItem in queryItems)
                {
                    // A repeated attribute name, such as a lower and upper bound, keeps a single
                    // entry.
                    _searchNames[qItem.AttributeName] = qItem.QueryOp.QueryObjectType;
                }

                foreach (QueryItem qItem in queryItems)
                {
                    _linqQuery += qItem.ToLinqQueryString();
                }
            }
            catch (System.Exception exc)
            {
                // After a parse error SearchNames is empty rather than null, while _linqQuery
                // keeps any text appended before the error.
                _searchNames = new Dictionary<string, Type>();
                Logger.AddErrorMessage("UpdateSearchNames", exc.Message);
            }
        }

        #endregion
    }
}
