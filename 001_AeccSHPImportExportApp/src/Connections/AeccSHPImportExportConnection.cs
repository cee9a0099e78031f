using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AeccSHPImportExportApp.Settings;
using OSGeo.FDO.Schema;

namespace AeccSHPImportExportApp.Connections
{
    /// <summary>
    /// The plug-in's access to shapefiles.
    /// </summary>
    public class AeccSHPImportExportConnection
    {
        /// <summary>
        /// The attributes a shapefile holds (from its .dbf table), with their types and the values
        /// found for each.
        /// </summary>
        public static SHPAttributesFound GetSHPFileInfo(string shpPathAndFileName)
        {
            var found = new SHPAttributesFound();
            found.SHPFileNameAndPath = shpPathAndFileName;
            string dbfFile = Path.ChangeExtension(shpPathAndFileName, ".dbf");
            if (!File.Exists(dbfFile))
            {
                return found;
            }
            using (var reader = new BinaryReader(File.OpenRead(dbfFile)))
            {
                reader.ReadBytes(4);
                int recordCount = reader.ReadInt32();
                short headerLength = reader.ReadInt16();
                reader.ReadInt16();
                reader.ReadBytes(20);
                var fields = new List<Tuple<string, char, int, int>>();
                while (reader.BaseStream.Position < headerLength - 1)
                {
                    byte[] descriptor = reader.ReadBytes(32);
                    if (descriptor[0] == 0x0D) break;
                    string name = Encoding.ASCII.GetString(descriptor, 0, 11).TrimEnd('\0', ' ');
                    fields.Add(Tuple.Create(name, (char)descriptor[11], (int)descriptor[16], (int)descriptor[17]));
                }
                foreach (var field in fields)
                {
                    found.SHPAttributes.Add(new SHPAttribute { AttributeName = field.Item1, DataType = ToDataType(field.Item2, field.Item4) });
                }
                reader.BaseStream.Position = headerLength;
                for (int r = 0; r < recordCount; r++)
                {
                    byte deleted = reader.ReadByte();
                    foreach (var field in fields)
                    {
                        string text = Encoding.Default.GetString(reader.ReadBytes(field.Item3)).Trim();
                        if (deleted == (byte)'*') continue;
                        object value = ToValue(text, ToDataType(field.Item2, field.Item4));
                        List<object> values = found.GetAttList(field.Item1);
                        if (value != null && !values.Contains(value)) values.Add(value);
                    }
                }
            }
            return found;
        }

        private static DataType ToDataType(char dbfType, int decimals)
        {
            switch (char.ToUpperInvariant(dbfType))
            {
                case 'N': return decimals > 0 ? DataType.DataType_Double : DataType.DataType_Int32;
                case 'F': return DataType.DataType_Double;
                case 'L': return DataType.DataType_Boolean;
                case 'D': return DataType.DataType_DateTime;
                default: return DataType.DataType_String;
            }
        }

        private static object ToValue(string text, DataType type)
        {
            if (text.Length == 0) return null;
            switch (type)
            {
                case DataType.DataType_Double: return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? (object)d : null;
                case DataType.DataType_Int32: return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? (object)i : null;
                case DataType.DataType_Boolean: return "TtYy".IndexOf(text[0]) >= 0;
                case DataType.DataType_DateTime: return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt) ? (object)dt : null;
                default: return text;
            }
        }
    }
}
