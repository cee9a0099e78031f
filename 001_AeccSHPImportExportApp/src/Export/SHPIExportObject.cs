using System.Collections.Generic;
using AeccSHPImportExportApp.Settings;
using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.Export
{
    /// <summary>
    /// One drawing entity to export: its vertices as parallel x, y, z arrays and its attributes in
    /// field order.
    /// </summary>
    public class SHPIExportObject
    {
        #region Properties
        public List<SHPAttribute> AttributesToExport { get; set; }
        public Entity ExportEntity { get; set; }
        public double[] xCoordinates { get; set; }
        public double[] yCoordinates { get; set; }
        public double[] zCoordinates { get; set; }
        #endregion //Properties

        public SHPIExportObject ()
        {
            AttributesToExport = new List<SHPAttribute>();
        }
    }
}
