// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices drawing tables (rows, columns, cells
// holding text) and table styles.
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TableStyle : DBObject
    {
        public string Name { get; set; } = "";

        internal override string DefaultKey => Name;
        internal override DBObject DefaultOwner(Database db) { return db.TableStyleDictionaryId.Target; }
        internal override void WriteFields(DrawingRecord record) { record.Set("name", Name); }
        internal override void ReadFields(DrawingRecord record) { Name = record.Get("name", Name); }
    }

    public class Cell
    {
        public string TextString { get; set; } = "";
    }

    public class Column
    {
        public double Width { get; set; } = 25.0;
    }

    public class Row
    {
        public double Height { get; set; } = 5.0;
    }

    public class CellRange
    {
        private CellRange(int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            TopRow = topRow;
            LeftColumn = leftColumn;
            BottomRow = bottomRow;
            RightColumn = rightColumn;
        }

        public int TopRow { get; }
        public int LeftColumn { get; }
        public int BottomRow { get; }
        public int RightColumn { get; }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            return new CellRange(topRow, leftColumn, bottomRow, rightColumn);
        }
    }

    /// <summary>A grid of text cells; Cells[row, column].</summary>
    public class Table : Entity
    {
        private List<List<Cell>> _cells = new List<List<Cell>>();

        public Table() { Cells = new CellIndexer(this); }

        public ObjectId TableStyle { get; set; }
        public Point3d Position { get; set; }
        public List<Row> Rows { get; } = new List<Row>();
        public List<Column> Columns { get; } = new List<Column>();
        public CellIndexer Cells { get; }
        public List<CellRange> MergedRanges { get; } = new List<CellRange>();

        public void SetSize(int rows, int columns)
        {
            Resize(Rows, rows);
            Resize(Columns, columns);
            _cells = Enumerable.Range(0, rows)
                .Select(r => Enumerable.Range(0, columns).Select(c => r < _cells.Count && c < _cells[r].Count ? _cells[r][c] : new Cell()).ToList())
                .ToList();
            MergedRanges.RemoveAll(m => m.BottomRow >= rows || m.RightColumn >= columns);
        }

        public void MergeCells(CellRange range) { MergedRanges.Add(range); }

        /// <summary>
        /// Empty here, so nothing is laid out; in AutoCAD it recomputes the table's layout and
        /// graphics after its rows, columns or cells change.
        /// </summary>
        public void GenerateLayout() { }

        private static void Resize<T>(List<T> list, int count) where T : new()
        {
            while (list.Count > count) list.RemoveAt(list.Count - 1);
            while (list.Count < count) list.Add(new T());
        }

        public class CellIndexer
        {
            private readonly Table _table;
            internal CellIndexer(Table table) { _table = table; }
            public Cell this[int row, int column] => _table._cells[row][column];
        }

        internal override void WriteFields(DrawingRecord record)
        {
            base.WriteFields(record);
            record.SetId("style", TableStyle);
            record.SetPoint("position", Position);
            record.Set("size", Rows.Count + "," + Columns.Count);
            record.Set("widths", string.Join(";", Columns.Select(c => DrawingRecord.Format(c.Width))));
            foreach (CellRange m in MergedRanges) record.Add("merge", m.TopRow + "," + m.LeftColumn + "," + m.BottomRow + "," + m.RightColumn);
            for (int r = 0; r < Rows.Count; r++)
            {
                record.Add("row", string.Join("|", _cells[r].Select(c => c.TextString.Replace("\\", "\\\\").Replace("|", "\\p"))));
            }
        }

        internal override void ReadFields(DrawingRecord record)
        {
            base.ReadFields(record);
            TableStyle = record.GetId("style");
            Position = record.GetPoint("position");
            List<string[]> rows = record.GetAll("row").Select(SplitRow).ToList();
            int[] size = record.GetInts("size");
            SetSize(size.Length > 0 ? size[0] : rows.Count, size.Length > 1 ? size[1] : rows.Select(r => r.Length).DefaultIfEmpty(0).Max());
            double[] widths = record.GetDoubles("widths");
            for (int c = 0; c < Columns.Count && c < widths.Length; c++) Columns[c].Width = widths[c];
            foreach (int[] m in record.GetAll("merge").Select(DrawingRecord.ParseInts)) MergedRanges.Add(CellRange.Create(this, m[0], m[1], m[2], m[3]));
            for (int r = 0; r < rows.Count && r < Rows.Count; r++)
            {
                for (int c = 0; c < rows[r].Length && c < Columns.Count; c++) _cells[r][c].TextString = rows[r][c];
            }
        }

        private static string[] SplitRow(string row)
        {
            var cells = new List<string>();
            var current = new System.Text.StringBuilder();
            for (int i = 0; i < row.Length; i++)
            {
                if (row[i] == '\\' && i + 1 < row.Length) { current.Append(row[++i] == 'p' ? '|' : row[i]); }
                else if (row[i] == '|') { cells.Add(current.ToString()); current.Clear(); }
                else current.Append(row[i]);
            }
            cells.Add(current.ToString());
            return cells.ToArray();
        }
    }
}
