// Stand-in for the CAD host: the drawing file. A plain-text file, one object a line:
//   Type [handle] name=value name=value ...
// Handles are hexadecimal; a line without one gets the next free handle. Values holding spaces are
// written in double quotes with \" \\ \n escapes. "owner" and "key" place an object in a dictionary
// or block (entities default to model space), "xdict" names its extension dictionary. Lines starting
// with # are comments. See README.md for the fields of each type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        private static readonly Dictionary<string, Type> Types = typeof(DBObject).Assembly.GetTypes()
            .Where(t => typeof(DBObject).IsAssignableFrom(t) && !t.IsAbstract)
            .GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        public static void Read(Database db, IEnumerable<string> lines)
        {
            var records = lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).Select(l => DrawingRecord.Parse(l, db)).ToList();
            var objects = new Dictionary<DrawingRecord, DBObject>();
            foreach (DrawingRecord record in records.OrderBy(r => r.Handle == 0))
            {
                DBObject obj = record.Handle == 0 ? null : db.GetObjectId(false, new Handle(record.Handle), 0).Target;
                if (obj == null)
                {
                    if (!Types.TryGetValue(record.Type, out Type type)) throw new FormatException("Unknown object type in drawing: " + record.Type);
                    obj = (DBObject)Activator.CreateInstance(type, true);
                    db.AddObject(obj, null, record.Handle);
                }
                objects[record] = obj;
            }
            foreach (DrawingRecord record in records)
            {
                DBObject obj = objects[record];
                record.Target = obj;
                obj.ReadFields(record);
                if (obj is Entity entity) entity.Layer = record.Get("layer", entity.Layer);
                obj.ExtensionDictionary = record.GetId("xdict");
            }
            foreach (DrawingRecord record in records)
            {
                DBObject obj = objects[record];
                DBObject owner = record.Has("owner") ? record.GetId("owner").Target : obj.DefaultOwner(db);
                if (owner == null) continue;
                obj.OwnerId = owner.ObjectId;
                if (owner is DBDictionary dict) dict.SetAt(record.Get("key", obj.DefaultKey), obj);
                else if (owner is BlockTableRecord btr && obj is Entity ent && !btr.Entities.Contains(ent)) btr.Entities.Add(ent);
                else if (owner is BlockTable bt && obj is BlockTableRecord rec) bt.Records[rec.Name] = rec;
                else if (owner is SymbolTable st && obj is SymbolTableRecord sr && !st.Records.Contains(sr)) st.Records.Add(sr);
            }
        }

        public static IEnumerable<string> Write(Database db)
        {
            yield return "# Drawing (host stand-in): one object a line, Type handle name=value ...";
            foreach (DBObject obj in db.Objects.Where(o => !o.IsErased && !o.OwnerId.IsErased).ToList())
            {
                var record = new DrawingRecord(obj.GetType().Name, obj.Handle.Value, db);
                if (!obj.OwnerId.IsNull)
                {
                    record.SetId("owner", obj.OwnerId);
                    if (obj.OwnerId.Target is DBDictionary dict) record.Set("key", dict.KeyOf(obj));
                }
                if (!obj.ExtensionDictionary.IsNull) record.SetId("xdict", obj.ExtensionDictionary);
                if (obj is Entity entity) record.Set("layer", entity.Layer);
                obj.WriteFields(record);
                yield return record.ToString();
            }
        }
    }

    /// <summary>One line of the drawing file: the object's type, handle and named values.</summary>
    internal class DrawingRecord
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly Database _db;

        public DrawingRecord(string type, long handle, Database db)
        {
            Type = type;
            Handle = handle;
            _db = db;
        }

        public string Type { get; }
        public long Handle { get; }
        public DBObject Target { get; set; }

        #region Values

        public bool Has(string name) { return _fields.Any(f => f.Key == name); }
        public string Get(string name, string defaultValue = "") { return Has(name) ? _fields.Last(f => f.Key == name).Value : defaultValue; }
        public IEnumerable<string> GetAll(string name) { return _fields.Where(f => f.Key == name).Select(f => f.Value); }
        public IEnumerable<KeyValuePair<string, string>> Fields => _fields;

        public void Set(string name, string value)
        {
            _fields.RemoveAll(f => f.Key == name);
            Add(name, value);
        }

        public void Add(string name, string value) { _fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }

        public double GetDouble(string name, double defaultValue = 0)
        {
            return Has(name) ? double.Parse(Get(name), CultureInfo.InvariantCulture) : defaultValue;
        }

        public void SetDouble(string name, double value) { Set(name, Format(value)); }

        public bool GetBool(string name, bool defaultValue = false) { return Has(name) ? bool.Parse(Get(name)) : defaultValue; }

        public Point3d GetPoint(string name) { return ParsePoint(Get(name, "0,0,0")); }

        public void SetPoint(string name, Point3d p) { Set(name, FormatPoint(p)); }

        public ObjectId GetId(string name) { return ParseId(Get(name, "0")); }

        public void SetId(string name, ObjectId id) { Set(name, id.Handle.ToString()); }

        public int[] GetInts(string name) { return ParseInts(Get(name)); }

        public double[] GetDoubles(string name)
        {
            return Get(name).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        public ObjectId ParseId(string handle)
        {
            long value = long.Parse(handle.Trim(), NumberStyles.HexNumber);
            return value == 0 ? ObjectId.Null : _db.GetObjectId(false, new Handle(value), 0);
        }

        public static int[] ParseInts(string text)
        {
            return text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
        }

        public static Point3d ParsePoint(string text)
        {
            double[] v = text.Split(',').Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }

        public static string FormatPoint(Point3d p) { return Format(p.X) + "," + Format(p.Y) + "," + Format(p.Z); }

        public static string Format(double value) { return value.ToString("R", CultureInfo.InvariantCulture); }

        #endregion

        #region Result buffers

        /// <summary>Writes a typed value as tv=code:value (ids as handles).</summary>
        public void AddTypedValue(TypedValue tv)
        {
            string value;
            switch (tv.Value)
            {
                case ObjectId id: value = id.Handle.ToString(); break;
                case double d: value = Format(d); break;
                case Point3d p: value = FormatPoint(p); break;
                case IFormattable f: value = f.ToString(null, CultureInfo.InvariantCulture); break;
                default: value = Convert.ToString(tv.Value, CultureInfo.InvariantCulture); break;
            }
            Add("tv", tv.TypeCode + ":" + value);
        }

        public IEnumerable<TypedValue> GetTypedValues()
        {
            foreach (string text in GetAll("tv"))
            {
                int colon = text.IndexOf(':');
                int code = int.Parse(text.Substring(0, colon), CultureInfo.InvariantCulture);
                string value = text.Substring(colon + 1);
                yield return new TypedValue(code, ParseTypedValue(code, value));
            }
        }

        private object ParseTypedValue(int code, string value)
        {
            if ((code >= 330 && code <= 369) || (code >= 390 && code <= 399)) return ParseId(value);
            if ((code >= 10 && code <= 39) || (code >= 1010 && code <= 1013)) return ParsePoint(value);
            if ((code >= 40 && code <= 59) || (code >= 140 && code <= 149) || (code >= 1040 && code <= 1042)) return double.Parse(value, CultureInfo.InvariantCulture);
            if ((code >= 60 && code <= 79) || (code >= 170 && code <= 179) || (code >= 270 && code <= 289) || code == 1070) return short.Parse(value, CultureInfo.InvariantCulture);
            if ((code >= 90 && code <= 99) || code == 1071) return int.Parse(value, CultureInfo.InvariantCulture);
            if (code >= 290 && code <= 299) return bool.Parse(value);
            return value;
        }

        #endregion

        #region Text

        public override string ToString()
        {
            var sb = new StringBuilder(Type).Append(' ').Append(Handle.ToString("X"));
            foreach (var f in _fields) sb.Append(' ').Append(f.Key).Append('=').Append(Quote(f.Value));
            return sb.ToString();
        }

        private static string Quote(string value)
        {
            if (value.Length > 0 && !value.Any(c => char.IsWhiteSpace(c) || c == '"' || c == '\\' || c == '#')) return value;
            var sb = new StringBuilder("\"");
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.Append('"').ToString();
        }

        public static DrawingRecord Parse(string line, Database db)
        {
            List<string> tokens = Tokenize(line);
            long handle = 0;
            int first = 1;
            if (tokens.Count > 1 && !tokens[1].Contains("="))
            {
                handle = long.Parse(tokens[1], NumberStyles.HexNumber);
                first = 2;
            }
            var record = new DrawingRecord(tokens[0], handle, db);
            foreach (string token in tokens.Skip(first))
            {
                int eq = token.IndexOf('=');
                if (eq < 0) throw new FormatException("Expected name=value in drawing line: " + line);
                record.Add(token.Substring(0, eq), token.Substring(eq + 1));
            }
            return record;
        }

        /// <summary>Splits on white space outside double quotes; quotes may open anywhere in a token.</summary>
        private static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false, any = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '\\' && i + 1 < line.Length)
                    {
                        char e = line[++i];
                        current.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e);
                    }
                    else if (c == '"') inQuotes = false;
                    else current.Append(c);
                }
                else if (c == '"') { inQuotes = true; any = true; }
                else if (char.IsWhiteSpace(c))
                {
                    if (any) tokens.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else { current.Append(c); any = true; }
            }
            if (any) tokens.Add(current.ToString());
            return tokens;
        }

        #endregion
    }
}
