/*
 * Resolves one file reference, read from a property set value, to a file on disk and lets the user
 * open it. The constructor trims the saved text and calls Update. Update reads DwgPath, XRefPath
 * and RootPath from the owning FileLinks and turns the saved text into a candidate path. If no
 * file exists there, it searches by file name through a chain of folders and stops at the first
 * hit. The result is stored in URL and FileName, which the grid commands read; static helpers
 * decide whether a value looks like a file reference and build relative paths.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Internal.ObjectBrowser;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace AeccSHPImportExportApp.PropertySetToolTip
{
    /// <summary>
    /// Instances need a FileLinks parent, because Update casts _parent to FileLinks and reads its
    /// paths.
    /// </summary>
    public class FileLink : BaseViewModel
    {

        private string _url = null;
        private string _fileName = null;
        private string _savedFileAndPath = null;
        private bool _isValid = false;
        private bool _isRelativePath = false;
        

        /// <summary>
        /// Upper-case extensions with a leading dot that mark a string as a file reference;
        /// HasReference(object) upper-cases its input before matching against them.
        /// </summary>
        public static readonly string[] FileReferenceExtensions = new string[]
        {
            ".ADF", ".ASC", ".BIL", ".BIP", ".BMP", ".BSQ", ".CAL", ".CALS", ".CATD",
            ".CG4", ".CSV", ".DDF", ".DDS", ".DEM", ".DGN", ".DIB", ".DOC", ".DOCM",
            ".DOCX", ".DOQ", ".DT0", ".DT1", ".DT2", ".DWF", ".DWFX", ".DWG", ".DXF",
            ".E00", ".ECW", ".EXR", ".FLC", ".FLI", ".FST", ".FT", ".GIF", ".GML", ".GP4",
            ".GZ", ".HDR", ".HTM", ".HTML", ".IG4", ".J2K", ".JP2", ".JPEG", ".JPG", ".LSP",
            ".MIF", ".MIL", ".MP4", ".NES", ".NEZ", ".NTF", ".NWS", ".PCT", ".PCX", ".PDF",
            ".PIC", ".PICT", ".PNG", ".PSD", ".RLC", ".RLE", ".RST", ".SDF", ".SES",
            ".SID", ".SQLITE", ".SWS", ".TAB", ".TGA", ".TIF", ".TIFF", ".XLS",
            ".XLSM", ".XLSX", ".XML", ".TXT"
        };

        public string URL 
        { 
            get { return _url; }
            set { SetProperty(ref _url, value); }
        }

        public string FileName 
        {
            get { return _fileName; }
            set { SetProperty(ref _fileName, value); }
        }

        public string SavedFileAndPath
        {
            get { return _savedFileAndPath; }
            set { SetProperty(ref _savedFileAndPath, value); }
        }

        public bool IsValid
        {
            // Reading IsValid re-runs File.Exists on URL and stores the result, so any value
            // assigned earlier is replaced whenever the property is read; a null or missing URL
            // reads as false.
            get 
            {
                SetProperty(ref _isValid, File.Exists(URL));
                return _isValid;
            }
            set { SetProperty(ref _isValid, value); }
        }

        public bool IsRelativePath 
        {
            get { return _isRelativePath; }
            set { SetProperty(ref _isRelativePath, value); }
        }
        

        public bool IsFullPath {  get; set; }

        RelayCommand _goToUrl;

        public ICommand GoToUrl
        {
            get
            {
                // The command is created on first access and reused after that.
                if (_goToUrl == null)
                    _goToUrl = new RelayCommand(param => this.OnGoToUrl());
                return _goToUrl;
            }
        }

        public FileLink(FileLinks parent, string referenceName) : base(parent)
        {
            // With a null parent or reference name, the paths stay null and Update never runs.
            if (parent == null || referenceName == null)
                return;

            this.SavedFileAndPath = referenceName.Trim();
                        
            this.Update(parent.ShpPath, parent.RootPath);
        }
        

        /// <summary>
        /// Resolution order: the saved text as a path relative to DwgPath, as a full path, or
        /// joined to RootPath. If that file does not exist, a recursive name search runs under the
        /// xref folder and its parent, then the drawing folder's parent, then the shp path and its
        /// folder, and finally RootPath. Each later step runs only while IsValid is still false.
        /// </summary>
        public void Update(string shpPath, string drawingPath = "")
        {
            var f = this._parent as FileLinks;
            // The drawingPath argument is replaced by the parent's DwgPath, so the value a caller
            // passes has no effect here.
            drawingPath = f.DwgPath;
            string xrefPath = f.XRefPath;

            // This local shadows the _url field; the resolved path is published only through the
            // URL property.
            string _url = "";

            if (this.SavedFileAndPath.IsRelativePath())
            {
                IsRelativePath = true;
                _url = this.SavedFileAndPath.GetAbsolutePath(
                    (this._parent as FileLinks).DwgPath);
            }
            else if (this.SavedFileAndPath.IsFullPath())
            {
                IsFullPath = true;
                _url = this.SavedFileAndPath;
            }
            else
            {
                // The text is neither relative nor full, so it is joined to RootPath after a
                // trailing backslash is ensured; a null RootPath leaves the text unchanged.
                // Example: RootPath D:\Data and saved text img\a.png give D:\Data\img\a.png.
                string rootPath = (this._parent as FileLinks).RootPath;
                if (rootPath != null)
                {
                    rootPath = rootPath.Trim();
                    if (!rootPath.EndsWith(@"\"))
                        rootPath += "\\";
                }

                _url = System.IO.Path.Combine(rootPath ?? string.Empty,
                    this.SavedFileAndPath);
            }

            // URL is set only when the candidate file exists, so a failed lookup keeps any URL
            // from an earlier Update.
            IsValid = File.Exists(_url);

            var fileObject = new FileInfo(_url);
            if (fileObject.Exists)
            {
                this.URL = fileObject.FullName;

                IsValid = true;
            }

            // file is the bare file name and parent is the name of its containing folder; file is
            // the search key for every FindFile call below and becomes the full path on a hit.
            var file = fileObject.Name;
            var parent = fileObject.Directory.Name;

            // The xref path, made absolute against the drawing path when it is relative, supplies
            // a folder that is searched with all its subfolders; that folder's parent is tried
            // next.
            if(!IsValid && !string.IsNullOrEmpty(xrefPath))
            {
                _url = xrefPath;
                if (xrefPath.IsRelativePath())
                {
                    _url = xrefPath.GetAbsolutePath(drawingPath);
                }

                var fileObjectXRef = new FileInfo(_url);

                if (FindFile(ref file, parent, fileObjectXRef.DirectoryName))
                {
                    this.URL = file;
                    IsValid = true;
                }
                else
                {
                    // If the xref path has no parent folder, Parent is null and this search is
                    // skipped.
                    var dir = fileObjectXRef.Directory.Parent;
                    if (dir != null && FindFile(ref file, parent, dir.FullName))
                    {
                        this.URL = file;
                        IsValid = true;
                    }
                }
            }

            // Searches everything below the folder that contains the drawing's folder, so folders
            // beside the drawing's folder are included.
            if(!IsValid && !string.IsNullOrEmpty(drawingPath))
            {
                var fileObject1 = new FileInfo(drawingPath);
                var dir = fileObject1.Directory.Parent;

                if (dir != null && FindFile(ref file, parent, dir.FullName))
                {
                    this.URL = file;
                    IsValid = true;
                }
            }

            // When shpPath is relative, _url is first made absolute against DwgPath and then
            // searched; if that fails, the folder containing shpPath is searched as well.
            if(!IsValid && !string.IsNullOrEmpty(shpPath))
            {
                if (shpPath.IsRelativePath())
                {
                    _url = shpPath.GetAbsolutePath(
                        (this._parent as FileLinks).DwgPath);
                }

                if (FindFile(ref file, parent, _url))
                {
                    this.URL = file;
                    IsValid = true;
                }

                var fileObjectSHP = new FileInfo(shpPath);

                if(!IsValid && FindFile(ref file, parent, fileObjectSHP.DirectoryName))
                {
                    this.URL = file;
                    IsValid = true;
                }
            }

            if(!IsValid)
            {
                // Last resort: the whole tree under RootPath is searched; a null RootPath makes
                // FindFile return false.
                string rootPath = (this._parent as FileLinks).RootPath;
                if (rootPath != null)
                {
                    rootPath = rootPath.Trim();
                    if (!rootPath.EndsWith(@"\"))
                        rootPath += "\\";
                }

                if (FindFile(ref file, parent, rootPath))
                {
                    this.URL = file;
                    IsValid = true;
                }

            }


            // Writes the resolved path to the active document's command line, so an open document
            // is required.
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            doc.Editor.WriteMessage("\nImage Path: " + this.URL);

            // FileName is derived from URL, so it stays null while no lookup has succeeded.
            this.FileName = System.IO.Path.GetFileName(this.URL);
        }

        /// <summary>
        /// Depth-first search for a file whose name equals _url, which holds a bare file name on
        /// entry. Only files with the same extension are listed, names are compared
        /// case-sensitively, and on a hit _url becomes the full path. A match directly in dir wins
        /// over its subfolders, which are searched in the order returned. Errors such as a null or
        /// missing dir or a denied folder are swallowed and count as not found.
        /// </summary>
        private bool FindFile(ref string _url, string parentDir, string dir)
        {
            try
            {
                var fileObject = new FileInfo(_url);
                
                var extension = fileObject.Extension;       
                
                foreach (var file in Directory.EnumerateFiles((dir),
                    "*" + extension))
                {
                    var f = new FileInfo(file);

                    if (f.Name == _url)
                    {
                        _url = file;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            try
            {

                var dirs = Directory.GetDirectories(dir);
                foreach (var d in dirs)
                {
                    if (FindFile(ref _url,  parentDir, d))
                        return true;
                }
            }
            catch
            {
                
            }
            return false;
        }

        /// <summary>
        /// IsValid re-checks the file at this point; an existing file is handed to the shell so it
        /// opens in its associated program, and otherwise a not-found message is shown.
        /// </summary>
        public void OpenFile()
        {
            if(IsValid)
            {
                Process.Start(new ProcessStartInfo(URL) { UseShellExecute = true });
            }
            else
                System.Windows.Forms.MessageBox.Show(Properties.Resources.File_not_found);
        }

        /// <summary>
        /// Only non-empty strings can be references; trimming and upper-casing make the match
        /// against the extension list case-insensitive. For a comma list such as a.pdf,b.dwg, only
        /// the ending (here .DWG) is tested.
        /// </summary>
        public static bool HasReference(object propValue)
        {
            if (propValue is string)
            {
                var t = propValue as string;
                if (!string.IsNullOrEmpty(t))
                {
                    t = t.Trim().ToUpper();

                    {
                        if (HasReference(t))
                            return true;                        
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the ending only and is case-sensitive, so MAP.PNG matches .PNG but map.png
        /// does not.
        /// </summary>
        public static bool HasReference(string f)
        {
            return FileReferenceExtensions.Any(x => f.EndsWith(x));
        }

        /// <summary>
        /// Exceptions from OpenFile, such as a failed process start, are reported through
        /// WriteErrorMessage instead of reaching the UI.
        /// </summary>
        private void OnGoToUrl()
        {
            try
            {
                OpenFile();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnGoToUrl", ex.Message);
            }
        }

        /// <summary>
        /// Builds path2 relative to path1 by comparing backslash-separated parts. If either
        /// argument is null or empty, or the first parts differ, path2 is returned as given.
        /// Example: path1 C:\a\b and path2 C:\a\c\f.txt share C: and a, so one parent step is
        /// emitted for b, followed by c\ and f.txt.
        /// </summary>
        public static string RelativePath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2))
                return path2;

            string[] dirs1 = path1.Split('\\');
            string[] dirs2 = path2.Split('\\');

            int len = dirs1.Length < dirs2.Length ? dirs1.Length : dirs2.Length;
            int lastCommonRoot = -1;

            // find the last index of common root
            for (int index = 0; index < len; index++)
            {
                // Parts are compared case-sensitively, so C:\A and c:\a share no root.
                if (dirs1[index] == dirs2[index])
                    lastCommonRoot = index;
                else
                    break;
            }

            //if there is no common root, return the absolute file path
            if (lastCommonRoot == -1)
            {
                return path2;
            }

            StringBuilder sb = new StringBuilder();

            // One parent step is added for each remaining non-empty part of path1; the empty part
            // left by a trailing backslash is skipped.
            for (int index = lastCommonRoot + 1; index < dirs1.Length; index++)
            {
                if (dirs1[index].Length > 0)
                    sb.Append("..\\\\");
            }

            // The remaining parts of path2 are rejoined with backslashes, and its last part is
            // appended without one.
            for (int i = lastCommonRoot + 1; i < dirs2.Length - 1; i++)
            {
                sb.Append(dirs2[i] + "\\");
            }
            sb.Append(dirs2[dirs2.Length - 1]);

            return sb.ToString();
        }
    }
}
