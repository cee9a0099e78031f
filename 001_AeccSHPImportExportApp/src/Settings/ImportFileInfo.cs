using System;
using System.IO;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// A shapefile chosen for import; two are equal when they name the same path (ignoring case).
    /// </summary>
    public class ImportFileInfo
    {
        public ImportFileInfo(string pathAndFileName)
        {
            PathAndFileName = pathAndFileName;
            FileName = Path.GetFileName(pathAndFileName);
        }

        public string FileName { get; }
        public string PathAndFileName { get; }

        public override bool Equals(object obj)
        {
            return obj is ImportFileInfo other && string.Equals(PathAndFileName, other.PathAndFileName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (PathAndFileName ?? "").ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return FileName;
        }
    }
}
