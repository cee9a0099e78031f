/*
 * Builds the list of file references found in one object's property sets and backs the grid that
 * shows them. The data constructor first reads the drawing path, the xref path, the saved root
 * folder and the shapefile path. It then scans every attribute value and creates one FileLink per
 * reference; each FileLink resolves itself at construction by reading those paths from this
 * object. Changing RootPath, directly or through the folder dialog, re-resolves every link. The
 * other commands open a link or copy cells and rows to the clipboard.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows.ToolPalette;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AeccSHPImportExportApp.PropertySetToolTip
{
    public class FileLinks : BaseViewModel
    {
        /// <summary>
        /// Leaves every path except DwgPath null and the list empty; reading DwgPath requires an
        /// active document.
        /// </summary>
        public FileLinks() : base(null)
        {
            FileLinksFound = new ObservableCollection<FileLink>();
            DwgPath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename;
        }

        private string _rootPath;
        private string _shpPath;
        private string _dwgPath;
        private string _xrefPath;
        RelayCommand _openPath;      
        RelayCommand _dgvClick;
        RelayCommand _copyValue;
        RelayCommand _copyRow;


        /// <summary>
        /// The paths must be set before any FileLink is created, because each link's constructor
        /// calls Update, which reads DwgPath, XRefPath, RootPath and ShpPath from this object.
        /// </summary>
        public FileLinks(Dictionary<string, List<SHPAttribute>> propSetInfo, string xRefPath)
        {
            // A null dictionary returns before FileLinksFound is created, so the collection stays
            // null.
            if (propSetInfo == null)
                return;

            // The collection must exist before RootPath is assigned, because the RootPath setter
            // walks it; at this point it is still empty.
            FileLinksFound = new ObservableCollection<FileLink>();
            DwgPath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename;

            this.XRefPath = xRefPath;

           
            // The working database's drawing folder is passed as the default value when the
            // per-database root path setting is read.
            var dir = Path.GetDirectoryName(
                Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase.Filename);

            this.RootPath =
                (string)CommandSettings.GetValue(CommandSettings.RootPathKey, dir, Autodesk.AutoCAD.Runtime.Variable.StorageType.PerDatabase);

            ShpPath = "";
            // Takes the first attribute named SHPFilePathPropertyName inside the
            // shapefile-information property set. The loop stops after that set whether or not the
            // attribute was found, in which case ShpPath stays empty.
            foreach (var s in propSetInfo)
            {
                if (s.Key == PropertySetTools.ShapeFileInformationPropertySetName)
                {
                    foreach (var att in s.Value)
                    {
                        if (att.AttributeName == PropertySetTools.SHPFilePathPropertyName)
                        {
                            ShpPath = att.AttributeValue.ToString();
                            break;
                        }
                    }

                    break;
                }
            }


            // Every attribute of every set is tested, including the shapefile set, so the same
            // reference found twice produces two links.
            foreach (var val in propSetInfo)
            {
                foreach (var f in val.Value)
                {
                    if (FileLink.HasReference(f.AttributeValue))
                    {
                        string savedPath = f.AttributeValue.ToString();

                        // A comma-separated value yields one link per non-empty piece, so
                        // a.pdf,,b.png gives two links; FileLink trims each piece, but pieces are
                        // not rechecked against the extension list.
                        if (savedPath.Contains(","))
                        {
                            var refNames = savedPath.Split(",".ToArray(), System.StringSplitOptions.RemoveEmptyEntries);
                            foreach(var refName in refNames)
                            {
                                FileLink r = new FileLink(this, refName);
                                    FileLinksFound.Add(r);
                            }

                            continue;
                        }

                        FileLink refLink = new FileLink(this, savedPath);
                        FileLinksFound.Add(refLink);

                    }
                }
            }
        }

        public string RootPath
        {
            get { return _rootPath; }
            // Assigning a root re-runs Update on every link, which refreshes the grid; the new
            // root is not stored until SaveRootPath is called.
            set
            {
                SetProperty(ref _rootPath, value);

                foreach (FileLink link in this.FileLinksFound)
                {
                    link.Update(ShpPath, DwgPath);
                }
            }
        }

        public string ShpPath 
        {
            get { return _shpPath; }
            set { SetProperty(ref _shpPath, value); }
        }

        public string DwgPath
        {
            get { return _dwgPath; }
            set { SetProperty(ref _dwgPath, value); }
        }

        public string XRefPath
        {
            get { return _xrefPath; }
            set { SetProperty(ref _xrefPath, value); }
        }

        /// <summary>
        /// Stores RootPath per drawing under RootPathKey, the same key the constructor reads from.
        /// </summary>
        public void SaveRootPath()
        {
            CommandSettings.SetValue(CommandSettings.RootPathKey, this.RootPath,
                Autodesk.AutoCAD.Runtime.Variable.StorageType.PerDatabase);
        }

        public ObservableCollection<FileLink> FileLinksFound
        {
            get;set;
        }

        public ICommand OpenPath
        {
            get
            {
                if (_openPath == null)
                    _openPath = new RelayCommand(param => this.OnOpenPath());
                return _openPath;
            }
        }

        /// <summary>
        /// The dialog opens at the current root. On OK, the parent of the chosen folder is saved as
        /// the dialog's initial directory and the chosen folder becomes RootPath.
        /// </summary>
        private void OnOpenPath()
        {
            try
            {
                var frmMain = new System.Windows.Forms.FolderBrowserDialog
                {
                    SelectedPath = RootPath
                };

                if (frmMain.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    frmMain.SaveInitialDirectory(CommandSettings.InitialDirectoryFileLinksOpenPathKey,
                        Path.GetDirectoryName(frmMain.SelectedPath));

                    this.RootPath = frmMain.SelectedPath;

                    foreach (FileLink link in this.FileLinksFound)
                    {
                        link.Update(ShpPath, DwgPath);
                    }
                }


            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnOpenPath", ex.Message);
            }
        }

        public ICommand DgvClick
        {
            get
            {
                if (_dgvClick == null)
                    _dgvClick = new RelayCommand(param => this.OnDgvClick(param));
                return _dgvClick;
            }
        }

        /// <summary>
        /// Only a FileLink parameter is acted on; any other value is ignored.
        /// </summary>
        private void OnDgvClick(object param)
        {
            try
            {
                var r = param as FileLink;
                if (r != null)
                    r.OpenFile();
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnOpenPath", ex.Message);
            }
        }

        public ICommand CopyValue
        {
            get
            {
                if (_copyValue == null)
                    _copyValue = new RelayCommand(param => this.OnCopyValue(param));
                return _copyValue;
            }
        }

        /// <summary>
        /// Copies one cell of the current row, chosen by the column's display position: 0 is
        /// FileName, 1 is SavedFileAndPath, 2 is URL, so reordering columns changes what is copied.
        /// A missing current row or a null value throws inside the try and is reported through
        /// WriteErrorMessage.
        /// </summary>
        private void OnCopyValue(object param)
        {
            try
            {
                var dgv = param as System.Windows.Controls.DataGrid;
                if (dgv == null)
                    return;

                var fl = dgv.CurrentCell.Item as FileLink;

                switch (dgv.CurrentColumn.DisplayIndex)
                {
                    case 0: //Name Column
                        Clipboard.SetText(fl.FileName);
                        break;
                    case 1: //Saved Path and Name Column
                        Clipboard.SetText(fl.SavedFileAndPath);
                        break;
                    case 2: //URL
                        Clipboard.SetText(fl.URL);
                        break;
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnCopyValue", ex.Message);
            }
        }

        public ICommand CopyRow
        {
            get
            {
                if (_copyRow == null)
                    _copyRow = new RelayCommand(param => this.OnCopyRow(param));
                return _copyRow;
            }
        }

        /// <summary>
        /// Builds one line per selected FileLink with its name, saved path and URL separated by
        /// spaces. A null grid or a non-FileLink item throws and is reported.
        /// </summary>
        private void OnCopyRow(object param)
        {
            try
            {
                var dgv = param as System.Windows.Controls.DataGrid;
                string text = "";

                foreach (var fl in dgv.SelectedItems)
                {
                    var linkInfo = fl as FileLink;

                    text += linkInfo.FileName + " " + linkInfo.SavedFileAndPath + " " + linkInfo.URL + " " + Environment.NewLine;
                }


                Clipboard.SetText(text);
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("OnCopyRow", ex.Message);
            }
        }
    }
}
