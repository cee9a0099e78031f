/*
 * Records a query run against a SHP file and the ids it matched, formatted as a CSV row for
 * Logger's query section.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.EditorInput;    // for Editor
using Autodesk.AutoCAD.ApplicationServices.Core; //for Application class

using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class QueryInfo
{
    public string SHPFileName { get; set; }
    public string SHPQuery { get; set; }
    public List<int> SHPIdsFound { get; set; }

    public QueryInfo()
    {
    }
    public static string GetHeading()
    {
        string delimiter=",";
        string[] result = { Resources._SHP_File_Name, Resources.SHP_Query, Resources.Count, Resources.SHP_Ids_Found };
        return string.Join(delimiter,result);

    }
    /// <summary>
    /// The ids are joined with the same comma as the other fields, so they spread over as many
    /// columns as there are ids. For ids 3 and 7 the row ends ",2,3,7". SHPIdsFound must be set
    /// first, as AddQueryInfo does.
    /// </summary>
    public override string ToString()
    {
        string delimiter=",";
        string[] output = { SHPFileName,
                            SHPQuery,
                            SHPIdsFound.Count().ToString(),
                            string.Join(",", SHPIdsFound.Select(s=>s.ToString()).ToArray())
                          };
        return string.Join(delimiter, output);

    }
}
