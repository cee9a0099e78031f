/*
 * Describes one created property set for the CSV log as a two-column row, with GetHeading
 * supplying the matching header row.
 */
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class PropSetLogInfo
{
    public string PropertySetName { get; set; }
    public string DataSetObjType{ get; set; }

    public static string GetHeading()
    {
        string delimiter=",";
        string[] output = { Resources.Property_Set_Name, Resources.Data_Set_Object_Type};
        return string.Join(delimiter, output);
    }

    public override string ToString()
    {
        string delimiter=",";
        string[] output = { PropertySetName, DataSetObjType };
        return string.Join(delimiter, output);
    }
}
