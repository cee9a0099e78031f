/*
 * Describes one created point for the CSV log. GetHeading lists the localized column names, and
 * ToString produces the matching comma-separated row that Logger writes under the point section.
 */
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class PointLogInfo
{
    public string SHPFileName { get; set; }
    public int SHPFileId { get; set; }

    public string AcadHandle { get; set; }
    public string LayerName { get; set; }
    public string Style { get; set; }
    public string LabelStyle { get; set; }

    public string PointGroup{ get; set; }
    public string SettingName { get; set; }  
    public string PtName { get; set; }

    public int PtNumber { get; set; }
    
    /// <summary>
    /// The ten headings must match ToString's ten values in order, with point group names last as a
    /// single column.
    /// </summary>
    public static string GetHeading()
    {
        string delimiter = ",";
        string[] output = {
                                Resources._SHP_File_Name,
                                Resources.SHP_File_ID,
                                Resources.Point_Name,
                                Resources.Point_Number,
                                Resources.Handle, 
                                Resources.Setting_Name,
                                Resources.Layer_Name,
                                Resources.Style_Name,
                                Resources.Label_Style_Name,
                                Resources.Point_Group_Names

                          };
        return string.Join(delimiter, output);
    }


    public override string ToString()
    {
        string delimiter = ",";
        // Both numeric fields become text here; null strings, such as an unset PtName, become
        // empty cells.
        string[] output = {
                            SHPFileName,
                            SHPFileId.ToString(),
                            PtName,
                            PtNumber.ToString(),
                            AcadHandle,
                            SettingName,
                            LayerName,
                            Style,
                            LabelStyle,
                            PointGroup
                        };
        return string.Join(delimiter, output);
    }
}
