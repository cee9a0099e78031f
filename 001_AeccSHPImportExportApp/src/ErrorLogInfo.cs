/*
 * Holds one error entry for the CSV log and turns it into a comma-separated row, with GetHeading
 * giving the matching header row of localized column names.
 */
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class ErrorLogInfo
{
    public string ErrorLocation { get; set; }
    public string ErrorMessage { get; set; }
    public string OtherInfo { get; set; }
    public static string GetHeading()
    {
        string delimiter = ",";
        string[] output = {
                                Resources.Error_Location,
                                Resources.Error_Message,
                                Resources.Other_Info
                          };
        return string.Join(delimiter, output);
    }
    /// <summary>
    /// Fields are written in the same order as GetHeading, and null fields become empty cells.
    /// </summary>
    public override string ToString()
    {
        string delimiter = ",";
        string[] output = {
                                ErrorLocation,
                                ErrorMessage,
                                OtherInfo
                          };
        return string.Join(delimiter, output);
    }

}
