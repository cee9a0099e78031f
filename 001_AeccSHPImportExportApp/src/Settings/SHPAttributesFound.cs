/*
 * Collects what was read from one shapefile: its path and file name, its attribute definitions,
 * and, for each attribute name, a list of the values found in its features. GetAttList is where
 * values accumulate, creating a list the first time a name is used, while GetFoundValues reads a
 * list back and can quote its strings. GetFromFile lets the user pick a .shp file and fills a new
 * instance through the connection class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.Connections;

namespace AeccSHPImportExportApp.Settings
{
    public class SHPAttributesFound
    {
        private string _ShpFileNameAndPath;
        /// <summary>
        /// Setting a non-null path also sets SHPFileName to the path's last segment, so a path
        /// ending in roads.shp gives roads.shp. Setting null leaves SHPFileName as it was.
        /// </summary>
        public string SHPFileNameAndPath
        {
            get
            {
                return this._ShpFileNameAndPath;
            }
            set
            {
                this._ShpFileNameAndPath = value;

                if(this._ShpFileNameAndPath != null)
                {
                    this.SHPFileName = this.GetFileName(this._ShpFileNameAndPath);
                }
            }
        }
        public string SHPFileName { get; set; }
        public Dictionary<string, List<object>> FoundValues { get; set; }
        public List<SHPAttribute> SHPAttributes { get; set; }

        public SHPAttributesFound()
        {
            this.FoundValues = new Dictionary<string, List<object>>();
            this.SHPAttributes = new List<SHPAttribute>();
        }

        /// <summary>
        /// Returns the list already stored for attName. If there is none, it registers a new empty
        /// list under that name and returns it, so values the caller adds end up in FoundValues.
        /// </summary>
        public List<object> GetAttList(string attName)
        {
            if (this.FoundValues.ContainsKey(attName))
            {
                List<object> retval = new List<object>();

                if (this.FoundValues.TryGetValue(attName, out retval))
                {
                    return retval;
                }
            }

            List<object> objs = new List<object>();
            this.FoundValues.Add(attName, objs);

            return objs;
        }

        string GetFileName(string pathAndFileName)
        {
            return System.IO.Path.GetFileName(pathAndFileName);
        }

        /// <summary>
        /// When strQuote is null or empty, returns the stored list itself. Otherwise it returns a
        /// new list in which only strings are wrapped, e.g. quote ' turns ["A", 5] into ["'A'", 5].
        /// An unknown name gives a fresh empty list that is not added to FoundValues.
        /// </summary>
        public List<object> GetFoundValues(string attName, string strQuote)
        {
            List<List<object>> objVals = this.FoundValues.Where(f => f.Key == attName).Select(f => f.Value).ToList();

            if (objVals.Count > 0)
            {
                if (!string.IsNullOrEmpty(strQuote))
                {
                    List<object> objValsWQuotes = new List<object>();

                    foreach (object obj in objVals[0])
                    {
                        if (obj != null && obj is string)
                        {
                            objValsWQuotes.Add(strQuote + obj.ToString() + strQuote);
                        }
                        else
                        {
                            objValsWQuotes.Add(obj);
                        }
                    }

                    return objValsWQuotes;
                }
                else
                {
                    return objVals[0];
                }
            }

            return new List<object>();
        }

        /// <summary>
        /// Returns null if the dialog is cancelled. The chosen folder is saved under its own
        /// settings key so the next dialog opens there.
        /// </summary>
        public static SHPAttributesFound GetFromFile()
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = Properties.Resources.Open_Shapefile_Information_File;
                ofd.Filter = Properties.Resources.ESRI_Shapefile_shpshpAll_files_;
                ofd.Multiselect = false;

                ofd.GetInitialDirectoryAndApply(CommandSettings.InitialDirectorySSHPAttsGetFromFileKey);

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    ofd.SaveInitialDirectory(CommandSettings.InitialDirectorySSHPAttsGetFromFileKey, System.IO.Path.GetDirectoryName(ofd.FileName));

                    SHPAttributesFound ret = AeccSHPImportExportConnection.GetSHPFileInfo(ofd.FileName);
                    
                    return ret;
                }

                return null;
            }
        }

        public override string ToString()
        {
            return this.SHPFileName;
        }
    }
}
