/*
 * Holds per-drawing SHPDwgInfo entries in a string-keyed dictionary that the constructor creates
 * empty.
 */
using System.Collections.Generic;

namespace AeccSHPImportExportApp.Palette
{
    public class SHPAppInfo
    {
        public Dictionary<string, SHPDwgInfo> DWGInfos { get; set; }
        
        public SHPAppInfo()
        {
            DWGInfos = new Dictionary<string, SHPDwgInfo>();
        }
    }
}
