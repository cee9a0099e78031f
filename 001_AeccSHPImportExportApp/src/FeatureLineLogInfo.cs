/*
 * Describes one created feature line for the CSV log. GetHeading gives the localized header row,
 * and ToString gives the matching data row that Logger writes under the feature line section.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class FeatureLineLogInfo
{
    public string SHPFileName { get; set; }
    public int SHPFileId { get; set; }
    public string AcadHandle { get; set; }
    public string LayerName { get; set; }
    public string Style { get; set; }
    public string Site { get; set; }
    public string SettingName { get; set; }
    public string FLName { get; set; }
    
    /// <summary>
    /// The column order here differs from the property order and must stay in step with ToString,
    /// or the CSV values will sit under the wrong headings.
    /// </summary>
    public static string GetHeading()
    {
        string delimiter = ",";
        string[] output = {
                                Resources._SHP_File_Name,
                                Resources.SHP_File_ID,
                                Resources.Feature_Line_Name,
                                Resources.Handle,
                                Resources.Setting_Name,
                                Resources.Layer_Name,
                                Resources.Style_Name,
                                Resources.Site_Name

                          };
        return string.Join(delimiter, output);
    }
    public override string ToString()
    {
        string delimiter = ",";
        string[] output = {
                            SHPFileName,                        // String
                            SHPFileId.ToString(),               //int
                            FLName,
                            AcadHandle,                         // String
                            SettingName,                   // String
                            LayerName,                          // String
                            Style,                              //String
                            Site                                //String
                        };

        return string.Join(delimiter, output);
    }
}
