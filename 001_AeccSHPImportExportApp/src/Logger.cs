/*
 * Collects in memory what an import run creates, along with the errors and queries it meets, then
 * writes all of it to one CSV file next to the drawing. ResetLog must run first, because it
 * creates the lists that the Add methods append to; only AddPropSetInfo creates its list itself if
 * it is missing. Each Add method builds one record object and appends it. WriteLog then writes a
 * summary of counts, followed by one section per non-empty list: a header row from the record
 * type's GetHeading and one row per record from ToString. All state is static, so it is shared by
 * every caller until the next reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class
using Autodesk.AutoCAD.DatabaseServices;    //for Database, ObjectId etc.

using Autodesk.AutoCAD.Internal;

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;
public static class Logger
{

    /// <summary>
    /// Cleared by ResetLog; WriteLog builds its own path and does not read this property.
    /// </summary>
    public static string LogFilePathAndName{get;set;}
    public static List<QueryInfo> QueryInformation{get;set;}
    
    public static List<FeatureLineLogInfo> FeatureLineInformation { get; set; }
    public static List<PointLogInfo>PtLogInformation{get;set;}
    public static List<ErrorLogInfo> ErrorLogInformation{get;set;}
    public static List<PropSetLogInfo> PropertySetInformation{get;set;}

    /// <summary>
    /// Written in the summary only when it is above zero.
    /// </summary>
    public static int ShpFileProcessed { get; set; }
    public static void ResetLog()
    {
        LogFilePathAndName = "";
        QueryInformation = new List<QueryInfo>();
        FeatureLineInformation = new List<FeatureLineLogInfo>();
        PtLogInformation = new List<PointLogInfo>();
        ErrorLogInformation = new List<ErrorLogInfo>();
        PropertySetInformation = new List<PropSetLogInfo>();
        ShpFileProcessed = 0;
    }
    /// <summary>
    /// Example: with the working drawing saved as Site.dwg and addFileName "Import", the log goes
    /// to Site_Import_log.csv in the drawing's folder. Any existing file of that name is
    /// overwritten.
    /// </summary>
    public static void WriteLog(string addFileName)
    {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        try
        {
            string logFilePath = HostApplicationServices.WorkingDatabase.Filename;
            string dirName = System.IO.Path.GetDirectoryName(logFilePath);
            string fileName = System.IO.Path.GetFileNameWithoutExtension(logFilePath);

            string f = dirName + "\\" + fileName + "_" + addFileName + "_log.csv";


            try
            {
                 using (System.IO.StreamWriter file = new    System.IO.StreamWriter( f ))
                {
                    file.WriteLine(Resources.Summary)   ;


                    // Each summary line appears only when its count is non-zero, so an empty run
                    // writes just the summary title.
                    if(ShpFileProcessed > 0)
                        file.WriteLine(Resources.SHP_Files_Processed_ + $"{ShpFileProcessed}");

                    if(FeatureLineInformation.Count() > 0)
                        file.WriteLine(Resources.Feature_Lines_Created_ + $"{FeatureLineInformation.Count()}");
                    
                    if(PtLogInformation.Count > 0)
                        file.WriteLine(Resources.Cogo_Points_Created_ + $"{PtLogInformation.Count()}");

                    if(PropertySetInformation.Count > 0)
                        file.WriteLine(Resources.Property_Sets_Created_ + $"{PropertySetInformation.Count()}");
                    
                    if(QueryInformation.Count > 0)
                        file.WriteLine(Resources.Queries_ + $"{QueryInformation.Count()}");

                    if(ErrorLogInformation.Count > 0)
                        file.WriteLine(Resources.Errors_ + $"{ErrorLogInformation.Count()}");
                    // The path is reported once the summary is written, before the detail
                    // sections.
                    ed.WriteMessage("\n" + Resources.Log_File_ + f + "\n");

                    // Sections follow a fixed order: queries, feature lines, points, property
                    // sets, then errors.
                    if(QueryInformation.Count > 0)
                    {
                        file.WriteLine(Resources.Query_Information)   ;
                        file.WriteLine(QueryInfo.GetHeading());

                        foreach(var item in QueryInformation)
                        {
                            file.WriteLine(item.ToString());
                        }
                    }
                    if(FeatureLineInformation.Count() > 0)
                    {
                        file.WriteLine(Resources.Feature_LIne_Information);
                        file.WriteLine(FeatureLineLogInfo.GetHeading());

                        foreach(var flLogInfo in FeatureLineInformation)
                        {
                            file.WriteLine(flLogInfo.ToString());
                        }
                    }
                    if(PtLogInformation.Count > 0)
                    {
                        file.WriteLine(Resources.Point_Information);
                        file.WriteLine(PointLogInfo.GetHeading());

                        foreach(var item in PtLogInformation)
                        {
                            file.WriteLine(item.ToString());
                        }
                    }
                    if(PropertySetInformation.Count > 0)
                    {
                        file.WriteLine(Resources.Property_Set_Information);
                        file.WriteLine(PropSetLogInfo.GetHeading() );
                        foreach(var item in PropertySetInformation)
                        {
                            file.WriteLine(item.ToString());
                        }
                    }
                    if(ErrorLogInformation.Count > 0)
                    {
                        file.WriteLine(Resources.Error_Information);
                        file.WriteLine(ErrorLogInfo.GetHeading());

                        foreach(var item in ErrorLogInformation)
                        {
                            file.WriteLine(item.ToString());
                        }
                    }
                }
            }
            catch(System.Exception e1)
            {
                // The failure may be because the log file was open in Excel
                ed.WriteMessage("\n" + Resources.Unable_to_save_log_file_ + e1.Message);
            }
        }
        catch(System.Exception e)
        {
            // Failures while building the path from the drawing's file name are reported the same
            // way instead of being thrown.
            ed.WriteMessage("\n" + Resources.Unable_to_save_log_file_ + e.Message);
        }
    }
    /// <summary>
    /// ResetLog must have run, because ErrorLogInformation is not created here. otherInfo defaults
    /// to empty, so the third cell is blank.
    /// </summary>
    public static void AddErrorMessage(string errorLocation, string errorMessage, string otherInfo = "")
    {
        ErrorLogInfo err = new ErrorLogInfo();
        err.ErrorLocation = errorLocation;
        err.ErrorMessage = errorMessage;
        err.OtherInfo = otherInfo;

        ErrorLogInformation.Add(err);
    }
    public static void AddQueryInfo(string shpFileName, List<int> shpFileIds,string shpQuery)
    {
        QueryInfo q = new QueryInfo();
        q.SHPFileName = shpFileName;
        // The id list is copied, so later changes to the caller's list do not alter the logged
        // record.
        q.SHPIdsFound = new List<int>(shpFileIds);
        q.SHPQuery = shpQuery;
        QueryInformation.Add(q);
    }
    /// <summary>
    /// PtName and PtNumber are not set here, so for points logged this way those columns show an
    /// empty cell and 0.
    /// </summary>
    public static void AddPtLogInfo(  string acadHandle,
                                      string lblStyleName,
                                      string lyrName,
                                      string ptGroupName,
                                      string settingName,
                                      int shpFileId,
                                      string shpFileName,
                                      string styleName
                                      )
    {
        PointLogInfo pt = new PointLogInfo();
        pt.AcadHandle = acadHandle;
        pt.LabelStyle = lblStyleName;
        pt.LayerName = lyrName;
        pt.SettingName = settingName;
        pt.PointGroup = ptGroupName;
        pt.SHPFileId = shpFileId;
        pt.SHPFileName = shpFileName;
        pt.Style = styleName;

        PtLogInformation.Add(pt);
    }
    public static void AddFLLogInfo( string acadHandle,
                                    string lyrName,
                                    string settingName,
                                    int shpFileId,
                                    string shpFileName,
                                    string styleName,
                                    string siteName)
    {
        // FLName is not set here, so the feature line name column stays empty for entries added
        // this way.
        FeatureLineLogInfo fl = new FeatureLineLogInfo();
        fl.AcadHandle = acadHandle;
        fl.LayerName = lyrName;
        fl.SettingName = settingName;
        fl.SHPFileId = shpFileId;
        fl.SHPFileName = shpFileName;
        fl.Site = siteName;
        fl.Style = styleName;

        FeatureLineInformation.Add(fl);
    }

    public static void AddPropSetInfo(string propSetName, string dataSetObjType)
    {
        // Unlike the other Add methods, this one creates its list if ResetLog has not run.
        if(PropertySetInformation == null)
        {
            PropertySetInformation = new List<PropSetLogInfo>();
        }
        PropSetLogInfo p = new PropSetLogInfo();
        p.PropertySetName = propSetName;
        p.DataSetObjType = dataSetObjType;

        PropertySetInformation.Add(p);
    }

}
