/*
 * Builds the rows of a point/alignment report and writes them to a drawing table. The constructor
 * loads settings, alignments and style names, and ReadTable then overrides them with what an
 * existing table stored. Points enter only through AddPoints, which builds each row with CreateRow
 * from the current setting and alignments. Each row in PointData has an entry in _rowSources
 * holding its point id and raw values, which SortData, GetPointIds and the link list rely on.
 * UpdateTable sorts the rows, writes the cells, stores the source data in the table's extension
 * dictionary and links or unlinks the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.Settings;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.Utilities;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// The data behind a point/alignment table and its window: the report settings, up to three
    /// alignments, the chosen points as one grid row each (keyed by HeaderInformation.GetKeyPropertyName),
    /// and the drawing table they are written to. A table keeps what it was made from in its
    /// extension dictionary, so it can be read back, edited and refreshed.
    /// </summary>
    public class PointsStaOffsetData : BaseViewModel
    {
        #region Fields

        private readonly Transaction _trans;
        private readonly Database _db;
        /// <summary>
        /// When false, stored report settings are neither loaded nor saved, and the point property
        /// list is left as it was.
        /// </summary>
        private readonly bool _isInteractive;
        /// <summary>
        /// Null until a table is read or placed; UpdateTable sets it for a new table, so later
        /// calls rewrite that same table.
        /// </summary>
        private ObjectId _tableObjId;
        /// <summary>
        /// The scale the table was made at: the current drawing scale at first, replaced by the
        /// stored one in ReadTable and refreshed when a new table is placed.
        /// </summary>
        private double _scale;
        private ReportSetting _currentReportSetting;
        private Civil3DItem _alignment1;
        private Civil3DItem _alignment2;
        private Civil3DItem _alignment3;
        private string _tableStyleName;
        private bool _isDynamic;

        /// <summary>
        /// The point and the raw (unformatted) column values behind each grid row.
        /// </summary>
        private readonly Dictionary<IDictionary<string, object>, KeyValuePair<ObjectId, Dictionary<string, object>>> _rowSources =
            new Dictionary<IDictionary<string, object>, KeyValuePair<ObjectId, Dictionary<string, object>>>();

        #endregion

        #region Properties

        /// <summary>
        /// Static, so one list is shared by every instance; an interactive constructor replaces it
        /// with the built-in properties plus the drawing's UDPs and property sets.
        /// </summary>
        public static ObservableCollection<ObjectProperty> PointProperties { get; set; } = CreatePointProperties();

        public static ObservableCollection<ObjectProperty> AlignmentProperties { get; set; } = CreateAlignmentProperties();

        public ObservableCollection<ReportSetting> ReportSettings { get; set; }

        /// <summary>
        /// The rows are rebuilt for the columns of a newly chosen setting; the combo sets no setting
        /// (null) while its list changes.
        /// </summary>
        public ReportSetting CurrentReportSetting
        {
            get { return _currentReportSetting; }
            set
            {
                _currentReportSetting = value;
                NotifyPropertyChanged("CurrentReportSetting");
                if (value != null)
                {
                    // While PointData is still empty, as during construction, this rebuild adds
                    // nothing.
                    RebuildRows();
                }
            }
        }

        /// <summary>
        /// One row per point: the column key to the text shown.
        /// </summary>
        public ObservableCollection<IDictionary<string, object>> PointData { get; } = new ObservableCollection<IDictionary<string, object>>();

        /// <summary>
        /// The drawing's alignments by name, after a "&lt;None&gt;" item.
        /// </summary>
        public List<Civil3DItem> AlignmentItems { get; }

        public Civil3DItem Alignment1
        {
            get { return _alignment1; }
            set { _alignment1 = value; NotifyPropertyChanged("Alignment1"); }
        }

        public Civil3DItem Alignment2
        {
            get { return _alignment2; }
            set { _alignment2 = value; NotifyPropertyChanged("Alignment2"); }
        }

        public Civil3DItem Alignment3
        {
            get { return _alignment3; }
            set { _alignment3 = value; NotifyPropertyChanged("Alignment3"); }
        }

        public List<string> TableStyleNames { get; }

        public string TableStyleName
        {
            get { return _tableStyleName; }
            set { _tableStyleName = value; NotifyPropertyChanged("TableStyleName"); }
        }

        /// <summary>
        /// A dynamic table is linked to its points and alignments and refreshed when they change.
        /// </summary>
        public bool IsDynamic
        {
            get { return _isDynamic; }
            set { _isDynamic = value; NotifyPropertyChanged("IsDynamic"); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Reads the table given (ObjectId.Null for a new one). isInteractive is true when the window
        /// shows the data: the drawing's report settings and point properties are then loaded for it.
        /// </summary>
        public PointsStaOffsetData(Transaction trans, Database db, ObjectId tblObjId, bool isInteractive)
        {
            _trans = trans;
            _db = db;
            _isInteractive = isInteractive;
            _tableObjId = tblObjId;
            _scale = db.GetScale();

            CivilDocument civDoc = CivilApplication.ActiveDocument;
            if (isInteractive)
            {
                PointProperties = CreatePointProperties();
                // UDP entries show a "(UDP) " prefix but keep the bare UDP name for the lookup.
                PointProperties.AddRange(civDoc.PointUDPs.Select(udp => new ObjectProperty
                {
                    DisplayPropertyName = "(UDP) " + udp.Name,
                    PropertyName = udp.Name,
                    ObjType = ObjectType.UDP,
                }));
                PointProperties.AddRange(db.GetPropertySetInformation());
            }

            AlignmentItems = civDoc.GetAlignmentItems();
            TableStyleNames = db.GetACADTableNames();
            // A non-interactive build starts from no stored settings, so it always gets the
            // default setting, which ReadTable then replaces with the table's own.
            ReportSettings = new ObservableCollection<ReportSetting>(isInteractive
                ? ReportSetting.Deserialize(Defaults.ReadCommandDefault(Defaults.kPointAlignReportSettingsKey, ""))
                : new List<ReportSetting>());
            if (ReportSettings.Count == 0)
            {
                // Guarantees at least one setting, so the first one can be made current below.
                ReportSettings.Add(ReportSetting.CreateDefaultReportSetting(this));
            }
            // Set before the alignments; with no rows yet the rebuild does nothing.
            CurrentReportSetting = ReportSettings[0];
            TableStyleName = "Standard";
            IsDynamic = true;
            // Item 0 is the "<None>" entry, so no alignment is chosen until one is read or picked.
            Alignment1 = AlignmentItems[0];
            Alignment2 = AlignmentItems[0];
            Alignment3 = AlignmentItems[0];

            // The defaults are set first so that a table lacking a stored value keeps them.
            if (!tblObjId.IsNull)
            {
                ReadTable();
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Lets the user pick alignment 1, 2 or 3 in the drawing; a cancelled pick keeps the one
        /// chosen before.
        /// </summary>
        public void PickAlignment(int alignmentNumber)
        {
            Civil3DItem item = Application.DocumentManager.MdiActiveDocument.Editor.GetAlignment(AlignmentItems);
            if (item == null)
            {
                return;
            }
            // A number outside 1 to 3 changes nothing, and rows are not rebuilt here;
            // UpdateAlignment does that.
            switch (alignmentNumber)
            {
                case 1: Alignment1 = item; break;
                case 2: Alignment2 = item; break;
                case 3: Alignment3 = item; break;
            }
        }

        /// <summary>
        /// Recomputes the rows after alignment 1, 2 or 3 changed.
        /// </summary>
        public void UpdateAlignment(int alignmentNumber)
        {
            RebuildRows();
        }

        /// <summary>
        /// Shows the drawing's point groups; the checked ones, or none on cancel.
        /// </summary>
        public List<Civil3DItem> PickPointGroups()
        {
            SelectPointGroupsModel model = new SelectPointGroupsModel(CivilApplication.ActiveDocument.GetPointGroupItems());
            // Cancel returns an empty list, so ProcessPointGroups then adds nothing.
            if (PointsStaOffsetApplication.ShowModalWindow(new SelectPointGroupsWindow(model)))
            {
                return model.GetSelectedPointGroups();
            }
            return new List<Civil3DItem>();
        }

        public List<Civil3DItem> PickPoints()
        {
            return Application.DocumentManager.MdiActiveDocument.Editor.GetPoints();
        }

        /// <summary>
        /// Adds a row for each point of the groups that has none yet.
        /// </summary>
        public void ProcessPointGroups(List<Civil3DItem> pointGroupItems)
        {
            CogoPointCollection cogoPoints = CivilApplication.ActiveDocument.CogoPoints;
            foreach (Civil3DItem groupItem in pointGroupItems)
            {
                PointGroup group = (PointGroup)_trans.GetObject(groupItem.ObjId, OpenMode.ForRead);
                // Points shared by several groups get one row, since AddPoints skips ids already
                // present.
                AddPoints(group.GetPointNumbers().Select(n => cogoPoints.GetPointByPointNumber(n)));
            }
        }

        /// <summary>
        /// Adds a row for each point that has none yet.
        /// </summary>
        public void ProcessSelectedPoints(List<Civil3DItem> pointItems)
        {
            AddPoints(pointItems.Select(p => p.ObjId));
        }

        /// <summary>
        /// Removes the given grid rows.
        /// </summary>
        public void RemovePoints(List<object> rows)
        {
            // OfType skips selected grid items that are not rows.
            foreach (IDictionary<string, object> row in rows.OfType<IDictionary<string, object>>())
            {
                PointData.Remove(row);
                // Removing from both keeps every row in PointData paired with exactly one source
                // entry.
                _rowSources.Remove(row);
            }
        }

        /// <summary>
        /// Recomputes every row, so the columns of a changed report setting are filled.
        /// </summary>
        public void AddMissingPointData()
        {
            RebuildRows();
        }

        /// <summary>
        /// Orders the rows by the current setting's sort columns, in sort priority, on their raw
        /// values (numbers as numbers); columns without a sort keep the order they had.
        /// </summary>
        public void SortData()
        {
            // Each sort column gets the key "C" plus its header index, so two headers reading the
            // same property still sort separately.
            var sortColumns = CurrentReportSetting.HeaderInfo
                .Select((hInfo, index) => new { hInfo, Key = "C" + index })
                .Where(c => c.hInfo.SortBy == true)
                .OrderBy(c => c.hInfo.SortPriority)
                .ToList();
            if (sortColumns.Count == 0)
            {
                return;
            }

            var sortRows = new ObservableCollection<IDictionary<string, object>>();
            foreach (IDictionary<string, object> row in PointData)
            {
                // Sorting uses the raw values rather than the formatted text in the row.
                Dictionary<string, object> rawValues = _rowSources[row].Value;
                // The "Row" entry carries the grid row through the sort so it can be taken back
                // out afterwards.
                var sortRow = new Dictionary<string, object> { { "Row", row } };
                foreach (var column in sortColumns)
                {
                    // A column missing from the raw values sorts as null.
                    rawValues.TryGetValue(column.hInfo.GetKeyPropertyName(), out object value);
                    sortRow[column.Key] = value;
                }
                sortRows.Add(sortRow);
            }
            // A column is compared as numbers only when every value is a number, and as text otherwise.
            foreach (var column in sortColumns)
            {
                // One null or text value, as from a column whose alignment is unset, makes the
                // whole column compare as text.
                bool isNumeric = sortRows.All(r => IsNumber(r[column.Key]));
                foreach (var sortRow in sortRows)
                {
                    object value = sortRow[column.Key];
                    // Ints, longs and floats become doubles so a column compares one type; null
                    // becomes an empty string.
                    sortRow[column.Key] = isNumeric ? (object)Convert.ToDouble(value, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
                }
            }

            // Example: headers 0 and 2 sorted with priorities 2 and 1, header 0 descending, give
            // the clause "C2,C0 desc".
            string orderBy = string.Join(",", sortColumns.Select(c => c.Key + (c.hInfo.IsSortAscending ? "" : " desc")));
            List<IDictionary<string, object>> sorted = sortRows.Sort(orderBy).Select(r => (IDictionary<string, object>)r["Row"]).ToList();
            // Refilled in place so bindings to PointData keep working.
            PointData.Clear();
            PointData.AddRange(sorted);
        }

        /// <summary>
        /// Orders the report settings by name; the current one stays current.
        /// </summary>
        public void SortSettingSets()
        {
            // Held first because clearing the list can make the combo set the setting to null.
            ReportSetting current = CurrentReportSetting;
            List<ReportSetting> sorted = ReportSettings.OrderBy(s => s.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
            ReportSettings.Clear();
            ReportSettings.AddRange(sorted);
            // Setting it again also rebuilds the rows.
            CurrentReportSetting = current;
        }

        /// <summary>
        /// Imports the settings of a file the user chooses.
        /// </summary>
        public void ImportSettings(List<string> existingNames)
        {
            string fileName = ReportSetting.PickImportFile();
            if (fileName != "")
            {
                ImportSettings(existingNames, fileName);
            }
        }

        /// <summary>
        /// Adds the settings of an exported file; a name already in use gets a counter, e.g.
        /// "Standard (1)". The last one imported becomes current.
        /// </summary>
        public void ImportSettings(List<string> existingNames, string fileName)
        {
            // A copy, so the caller's list is left unchanged; each imported name is added to it,
            // so two imported settings with one name get distinct names too.
            List<string> names = new List<string>(existingNames);
            List<ReportSetting> imported = ReportSetting.Deserialize(File.ReadAllText(fileName));
            foreach (ReportSetting setting in imported)
            {
                setting.Name = setting.Name.CheckNameAndIncrement(names);
                names.Add(setting.Name);
                ReportSettings.Add(setting);
            }
            if (imported.Count > 0)
            {
                CurrentReportSetting = imported.Last();
            }
            // Sorting reselects the current setting, so the last imported one stays current.
            SortSettingSets();
        }

        /// <summary>
        /// Writes the rows into the drawing table: a new one placed at a point the user picks when
        /// placeNewTable is true (nothing is made if the pick is cancelled), else the table read.
        /// Row 0 holds the title, row 1 the headers. What the table was made from is kept in its
        /// extension dictionary; a dynamic table is linked to its points and alignments, a static one
        /// unlinked. scale is the drawing scale the table was made at.
        /// </summary>
        public void UpdateTable(bool placeNewTable, out double scale)
        {
            Table table;
            // A table not yet read or placed is always created, whatever placeNewTable says.
            if (placeNewTable || _tableObjId.IsNull)
            {
                // A new table takes the drawing's scale at this moment; an existing one keeps the
                // scale it was made at.
                _scale = _db.GetScale();
                scale = _scale;
                PromptPointResult pointResult = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint(new PromptPointOptions("\nSelect table insertion point: "));
                // On cancel scale is already set, but no table is made and nothing is written or
                // linked.
                if (pointResult.Status != PromptStatus.OK)
                {
                    return;
                }
                table = new Table { Position = pointResult.Value };
                BlockTableRecord space = (BlockTableRecord)_trans.GetObject(_db.CurrentSpaceId, OpenMode.ForWrite);
                // The new id replaces any table read before, so from now on this object edits the
                // new table.
                _tableObjId = space.AppendEntity(table);
                _trans.AddNewlyCreatedDBObject(table, true);
            }
            else
            {
                table = (Table)_trans.GetObject(_tableObjId, OpenMode.ForWrite);
                scale = _scale;
            }

            // Sorted first so the table rows follow the grid order; the stored link list then
            // follows it too.
            SortData();
            WriteCells(table, scale);
            // Written after the cells so the stored setting and ids match what the table shows.
            WriteTableData(table, scale);

            if (IsDynamic)
            {
                PointsStaOffsetApplication.LinkManager.AddTableLink(_tableObjId, GetLinkedObjectIds());
            }
            else
            {
                PointsStaOffsetApplication.LinkManager.RemoveTableLink(_tableObjId);
            }

            // Only an interactive run saves the whole setting list back as the drawing's command
            // default.
            if (_isInteractive)
            {
                Defaults.WriteCommandDefault(Defaults.kPointAlignReportSettingsKey, ReportSetting.Serialize(ReportSettings));
            }
        }

        #endregion

        #region Private Functions

        private static ObservableCollection<ObjectProperty> CreatePointProperties()
        {
            return new ObservableCollection<ObjectProperty>
            {
                new ObjectProperty { DisplayPropertyName = "Point Number", PropertyName = "PointNumber", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Point Name", PropertyName = "PointName", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Easting", PropertyName = "Easting", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Northing", PropertyName = "Northing", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Elevation", PropertyName = "Elevation", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Raw Description", PropertyName = "RawDescription", ObjType = ObjectType.Point },
                new ObjectProperty { DisplayPropertyName = "Full Description", PropertyName = "FullDescription", ObjType = ObjectType.Point },
            };
        }

        /// <summary>
        /// The property names are those AlignmentExtensions.GetAlignmentProperty reads; the cross
        /// slopes are told apart by their display names.
        /// </summary>
        private static ObservableCollection<ObjectProperty> CreateAlignmentProperties()
        {
            // Nine named properties plus eight cross slopes (two sides times four parts) make 17
            // entries.
            var properties = new ObservableCollection<ObjectProperty>
            {
                new ObjectProperty { DisplayPropertyName = "Station", PropertyName = "Station", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Offset", PropertyName = "Offset", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Alignment Name", PropertyName = "Name", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Design Speed", PropertyName = "DesignSpeeds", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Instantaneous Radius", PropertyName = "InstantaneousRadius", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Alignment Type", PropertyName = "AlignmentType", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Length", PropertyName = "Length", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Starting Station", PropertyName = "StartingStation", ObjType = ObjectType.Alignment },
                new ObjectProperty { DisplayPropertyName = "Ending Station", PropertyName = "EndingStation", ObjType = ObjectType.Alignment },
            };
            foreach (string side in new[] { "Left", "Right" })
            {
                foreach (string part in new[] { "In Lane", "In Shoulder", "Out Lane", "Out Shoulder" })
                {
                    // All eight share the PropertyName CrossSlopeAtStation; only the display name
                    // tells which slope is meant.
                    properties.Add(new ObjectProperty { DisplayPropertyName = side + " " + part + " Cross Slope", PropertyName = "CrossSlopeAtStation", ObjType = ObjectType.Alignment });
                }
            }
            return properties;
        }

        private static bool IsNumber(object value)
        {
            // Other numeric types, such as decimal or short, count as text in SortData.
            return value is double || value is int || value is uint || value is long || value is float;
        }

        /// <summary>
        /// Reads the setting, alignments, points, scale and style the table was made from, and
        /// whether it is linked (dynamic).
        /// </summary>
        private void ReadTable()
        {
            Table table = (Table)_trans.GetObject(_tableObjId, OpenMode.ForRead);
            DBDictionary tableDict = table.GetApplicationExtensionDictionary(_trans);

            // The table stores a one-item list with the setting it was made from; when the list
            // read back is empty the current setting stays.
            List<ReportSetting> tableSetting = ReportSetting.Deserialize(NODHelper.ReadStringValue(tableDict, _trans, Defaults.kPointAlignReportSettingsKey, ""));
            if (tableSetting.Count > 0)
            {
                ReportSetting sameName = ReportSettings.FirstOrDefault(s => s.Name == tableSetting[0].Name);
                if (sameName != null)
                {
                    // A setting with the table's name is replaced in place, so this read adds no
                    // second setting of that name.
                    ReportSettings[ReportSettings.IndexOf(sameName)] = tableSetting[0];
                }
                else
                {
                    ReportSettings.Add(tableSetting[0]);
                }
                // Rows are rebuilt here but there are none yet; points are added last.
                CurrentReportSetting = tableSetting[0];
            }

            // Alignments are set before the points are added, so alignment columns are computed
            // against them.
            Alignment1 = GetAlignmentItem(NODHelper.ReadObjectId(tableDict, _trans, Defaults.kPointAlign1TableAlignmentsKey));
            Alignment2 = GetAlignmentItem(NODHelper.ReadObjectId(tableDict, _trans, Defaults.kPointAlign2TableAlignmentsKey));
            Alignment3 = GetAlignmentItem(NODHelper.ReadObjectId(tableDict, _trans, Defaults.kPointAlign3TableAlignmentsKey));
            // The fallback is the current scale written with "R" and parsed back, giving the same
            // value when none was stored. Example: a table stored at 50 keeps scale 50 even when
            // the drawing is now at 100.
            _scale = double.Parse(NODHelper.ReadStringValue(tableDict, _trans, Defaults.kPointAlignReportTableScaleKey, _scale.ToString("R", CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            TableStyleName = ((TableStyle)_trans.GetObject(table.TableStyle, OpenMode.ForRead)).Name;
            // A table counts as dynamic only when the link manager exists and lists it.
            IsDynamic = PointsStaOffsetApplication.LinkManager != null && PointsStaOffsetApplication.LinkManager.GetTableObjIds().Contains(_tableObjId);

            RXClass pointClass = RXObject.GetClass(typeof(CogoPoint));
            // The stored list also holds the alignment ids, so only ids of the CogoPoint class
            // become rows.
            AddPoints(NODHelper.ReadObjectIdCollection(tableDict, _trans, Defaults.kPointAlignReportTableLinkedObjIdsKey)
                .Where(id => id.ObjectClass.IsDerivedFrom(pointClass)));
        }

        /// <summary>
        /// The item of an alignment id; "&lt;None&gt;" for no alignment or an erased one.
        /// </summary>
        private Civil3DItem GetAlignmentItem(ObjectId alignId)
        {
            // Erased alignments fall back to the "<None>" item instead of being looked up.
            if (alignId.IsNull || alignId.IsErased)
            {
                return AlignmentItems[0];
            }
            return Civil3DItem.GetAlignmentFromObjId(alignId, AlignmentItems);
        }

        private Alignment GetAlignment(DataType dataType)
        {
            // Any data type other than Alignment1 or Alignment2 selects Alignment3.
            Civil3DItem item = dataType == DataType.Alignment1 ? Alignment1 : dataType == DataType.Alignment2 ? Alignment2 : Alignment3;
            // A null result makes the column blank in GetColumnValue.
            if (item == null || item.ObjId.IsNull || item.ObjId.IsErased)
            {
                return null;
            }
            return _trans.GetObject(item.ObjId, OpenMode.ForRead) as Alignment;
        }

        private List<ObjectId> GetPointIds()
        {
            // Ids follow the row order; the lookup relies on each row having a source entry.
            return PointData.Select(row => _rowSources[row].Key).ToList();
        }

        private List<ObjectId> GetLinkedObjectIds()
        {
            // Points come first, then each alignment not already listed; null ids are skipped, so
            // unset alignments add nothing.
            List<ObjectId> linkedIds = GetPointIds();
            foreach (Civil3DItem item in new[] { Alignment1, Alignment2, Alignment3 })
            {
                if (item != null && !item.ObjId.IsNull && !linkedIds.Contains(item.ObjId))
                {
                    linkedIds.Add(item.ObjId);
                }
            }
            return linkedIds;
        }

        private void AddPoints(IEnumerable<ObjectId> pointIds)
        {
            // Checked against current rows and ids added in this call, so duplicates in the input
            // give one row.
            List<ObjectId> existing = GetPointIds();
            foreach (ObjectId pointId in pointIds)
            {
                if (!existing.Contains(pointId))
                {
                    existing.Add(pointId);
                    PointData.Add(CreateRow(pointId));
                }
            }
            // The rows are sorted after every call, even when nothing was added.
            SortData();
        }

        private void RebuildRows()
        {
            // Ids are taken before clearing, since clearing _rowSources loses them; erased points
            // are dropped.
            List<ObjectId> pointIds = GetPointIds().Where(id => !id.IsErased).ToList();
            PointData.Clear();
            _rowSources.Clear();
            // Each row is recomputed with the current setting and alignments.
            AddPoints(pointIds);
        }

        private IDictionary<string, object> CreateRow(ObjectId pointId)
        {
            CogoPoint cogoPt = (CogoPoint)_trans.GetObject(pointId, OpenMode.ForRead);
            IDictionary<string, object> row = new ExpandoObject();
            Dictionary<string, object> rawValues = new Dictionary<string, object>();
            // Two headers with the same key property name share one value; the later one wins.
            foreach (HeaderInformation hInfo in CurrentReportSetting.HeaderInfo)
            {
                string key = hInfo.GetKeyPropertyName();
                row[key] = GetColumnValue(cogoPt, hInfo, out object rawValue);
                rawValues[key] = rawValue;
            }
            // Registered here so SortData, GetPointIds and RemovePoints can find the point and raw
            // values of this row instance.
            _rowSources[row] = new KeyValuePair<ObjectId, Dictionary<string, object>>(pointId, rawValues);
            return row;
        }

        private string GetColumnValue(CogoPoint cogoPt, HeaderInformation hInfo, out object rawValue)
        {
            // Any column not of point type is an alignment column; without its alignment both text
            // and raw value are empty.
            if (hInfo.ColumnDataType != DataType.Point)
            {
                Alignment align = GetAlignment(hInfo.ColumnDataType);
                if (align == null)
                {
                    rawValue = null;
                    return "";
                }
                return align.GetAlignmentProperty(hInfo.ObjProperty, cogoPt, out rawValue);
            }
            // Point columns read property sets, UDPs or, for any other object type, the point's
            // own properties.
            switch (hInfo.ObjProperty.ObjType)
            {
                case ObjectType.PropertySet:
                    return cogoPt.GetPointPropertySet(hInfo.ObjProperty, out rawValue);
                case ObjectType.UDP:
                    return cogoPt.GetPointUDPProperty(hInfo.ObjProperty, out rawValue);
                default:
                    return GetPointProperty(cogoPt, hInfo.ObjProperty, out rawValue);
            }
        }

        /// <summary>
        /// Coordinates and elevations follow the point settings; other properties are read by name.
        /// </summary>
        private static string GetPointProperty(CogoPoint cogoPt, ObjectProperty objProperty, out object rawValue)
        {
            // Read on each call, so the drawing's current point settings format the value.
            SettingsPoint settingsPt = CivilApplication.ActiveDocument.Settings.GetSettings<SettingsPoint>();
            switch (objProperty.PropertyName)
            {
                case "Easting":
                    rawValue = cogoPt.Easting;
                    return settingsPt.GetCoordinateFormat(cogoPt.Easting);
                case "Northing":
                    rawValue = cogoPt.Northing;
                    return settingsPt.GetCoordinateFormat(cogoPt.Northing);
                case "Elevation":
                    rawValue = cogoPt.Elevation;
                    return settingsPt.GetElevationFormat(cogoPt.Elevation);
                default:
                    // An unknown property name gives a null raw value and an empty text.
                    rawValue = cogoPt.GetType().GetProperty(objProperty.PropertyName)?.GetValue(cogoPt);
                    return Convert.ToString(rawValue, CultureInfo.InvariantCulture) ?? "";
            }
        }

        private void WriteCells(Table table, double scale)
        {
            List<HeaderInformation> headers = CurrentReportSetting.HeaderInfo.ToList();
            table.TableStyle = _db.GetACADTableStyleByName(TableStyleName);
            // Two extra rows hold the title and headers: 5 points and 3 headers make a 7 by 3
            // table; at least one column is kept so the title has a cell.
            table.SetSize(PointData.Count + 2, Math.Max(1, headers.Count));
            table.Cells[0, 0].TextString = CurrentReportSetting.Title;
            // The title spans every column.
            table.MergeCells(CellRange.Create(table, 0, 0, 0, table.Columns.Count - 1));
            for (int col = 0; col < headers.Count; col++)
            {
                table.Cells[1, col].TextString = headers[col].Header;
                if (!headers[col].IsWidthAutomatic)
                {
                    // Stored widths are multiplied by the scale: width 1.5 at scale 50 gives 75.
                    table.Columns[col].Width = headers[col].Width * scale;
                }
                for (int row = 0; row < PointData.Count; row++)
                {
                    // Cells take the formatted text of each row; a missing value writes an empty
                    // cell.
                    PointData[row].TryGetValue(headers[col].GetKeyPropertyName(), out object text);
                    table.Cells[row + 2, col].TextString = text as string ?? "";
                }
            }
            // Layout is regenerated once all cells are set.
            table.GenerateLayout();
        }

        private void WriteTableData(Table table, double scale)
        {
            DBDictionary tableDict = table.GetApplicationExtensionDictionary(_trans);
            // Only the current setting is stored, as a one-item list, which ReadTable reads back
            // as its first entry.
            NODHelper.WriteStringValue(tableDict, _trans, Defaults.kPointAlignReportSettingsKey, ReportSetting.Serialize(new List<ReportSetting> { CurrentReportSetting }));
            // An unset alignment is stored as a null id, which ReadTable turns back into the
            // "<None>" item.
            NODHelper.WriteObjectId(tableDict, _trans, Defaults.kPointAlign1TableAlignmentsKey, Alignment1?.ObjId ?? ObjectId.Null);
            NODHelper.WriteObjectId(tableDict, _trans, Defaults.kPointAlign2TableAlignmentsKey, Alignment2?.ObjId ?? ObjectId.Null);
            NODHelper.WriteObjectId(tableDict, _trans, Defaults.kPointAlign3TableAlignmentsKey, Alignment3?.ObjId ?? ObjectId.Null);
            NODHelper.WriteObjectIdCollection(tableDict, _trans, Defaults.kPointAlignReportTableLinkedObjIdsKey, GetLinkedObjectIds().ToObjectIdCollection());
            // Written with "R" so ReadTable parses back the same double.
            NODHelper.WriteStringValue(tableDict, _trans, Defaults.kPointAlignReportTableScaleKey, scale.ToString("R", CultureInfo.InvariantCulture));
        }

        #endregion
    }
}
