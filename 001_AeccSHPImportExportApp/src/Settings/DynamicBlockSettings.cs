/*
 * Holds the list of dynamic block setting rows for a point setting and the grid commands that edit
 * it: add a row, delete selected rows, and move selected rows to the top, up one, down one or to
 * the bottom. Each new row is built from the shared DrawingSettings, whose block references fill
 * its block list, and from the SHP attributes held by the owning PointSettings. Opening an SHP
 * file replaces those attributes on the PointSettings and pushes the new list to every existing
 * row.
 */
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Input;

namespace AeccSHPImportExportApp.Settings
{
    public class DynamicBlockSettings : BaseViewModel
    {
        /// <summary>
        /// Requires parent's parent to be a PointSettings. The row list is still empty here, so the
        /// attribute step only records the SHP file name.
        /// </summary>
        public DynamicBlockSettings(PointSetting parent, DrawingSettings dwgSettings) : base(parent)
        {
            DynBlockSettings = new ObservableCollection<DynamicBlockSetting>();
            DwgSettings = dwgSettings;

            PointSettings pointSettings = this._parent._parent as PointSettings;
            AddSHPAttsFromPointSettings(pointSettings);
        }

        /// <summary>
        /// For XmlSerializer; DynBlockSettings and DwgSettings stay null until assigned.
        /// </summary>
        public DynamicBlockSettings() : base(null)
        {
        }

        #region AddRow

        private ICommand _addRow;
        public ICommand AddRow
        {
            get
            {
                if (_addRow == null)
                {
                    _addRow = new RelayCommand(param => OnAddRow());
                }

                return _addRow;
            }
        }

        /// <summary>
        /// The new row goes to the bottom; if construction throws, for example without a
        /// PointSettings grandparent, the error is logged and no row is added.
        /// </summary>
        private void OnAddRow()
        {
            try
            {
                // Each new row reads the block references from DwgSettings.
                DynamicBlockSetting dynBlockSetting = new DynamicBlockSetting(this, DwgSettings);
                DynBlockSettings.Add(dynBlockSetting);
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnAddRow", exc.Message);
            }
        }

        #endregion

        #region Delete Rows

        private ICommand _deleteRows;
        public ICommand DeleteRows
        {
            get
            {
                if (_deleteRows == null)
                {
                    _deleteRows = new RelayCommand(param => OnDeleteRows());
                }

                return _deleteRows;
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the selected rows first, because removing from the collection
        /// while enumerating a live Where over it would throw InvalidOperationException.
        /// </summary>
        private void OnDeleteRows()
        {
            try
            {
                //Loop through all selected dynamicblocksettings and the remove them from
                //the DynBlockSettings
                foreach (DynamicBlockSetting dynBlockSetting in DynBlockSettings.Where((DynamicBlockSetting m) => { return m.IsSelected; }).ToList())
                {
                    DynBlockSettings.Remove(dynBlockSetting);
                }
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnDeleteRows", exc.Message);
            }
        }

        #endregion

        #region MoveUpUp

        private ICommand _moveUpUp;
        public ICommand MoveUpUp
        {
            get
            {
                if (_moveUpUp == null)
                {
                    _moveUpUp = new RelayCommand(param => OnMoveUpUp());
                }

                return _moveUpUp;
            }
        }

        /// <summary>
        /// Selected rows move to index 0 one at a time in list order, so they end at the top in
        /// reverse order. Example: A, B, C, D with B and D selected gives B, A, C, D and then D, B,
        /// A, C. The ToList snapshot keeps the loop valid while Move changes the collection.
        /// </summary>
        private void OnMoveUpUp()
        {
            try
            {
                //Loop through all selected dynamicblocksettings and move them to the top of
                //the DynBlockSettings
                foreach (DynamicBlockSetting dynBlockSetting in
                    DynBlockSettings.Where((DynamicBlockSetting d) => { return d.IsSelected; }).ToList())
                {
                    if (dynBlockSetting.IsSelected)
                    {
                        int index = DynBlockSettings.IndexOf(dynBlockSetting);
                        if (index > 0)
                        {
                            DynBlockSettings.Move(index, 0);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnMoveUpUp", exc.Message);
            }
        }


        #endregion

        #region MoveUp

        private ICommand _moveUp;
        public ICommand MoveUp
        {
            get
            {
                if (_moveUp == null)
                {
                    _moveUp = new RelayCommand(param => OnMoveUp());
                }

                return _moveUp;
            }
        }

        /// <summary>
        /// Rows are taken top to bottom and each moves up one place; a selected row already at
        /// index 0 stays. Example: A, B, C with B and C selected gives B, A, C and then B, C, A.
        /// </summary>
        private void OnMoveUp()
        {
            try
            {
                //Loop through all selected dynamicblocksettings and move them up one place in
                //the DynBlockSettings
                foreach (DynamicBlockSetting dynBlockSetting in
                    DynBlockSettings.Where((DynamicBlockSetting d) => { return d.IsSelected; }).ToList())
                {
                    if (dynBlockSetting.IsSelected)
                    {
                        int index = DynBlockSettings.IndexOf(dynBlockSetting);
                        if (index > 0)
                        {
                            DynBlockSettings.Move(index, index - 1);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnMoveUp", exc.Message);
            }
        }


        #endregion

        #region MoveDown

        private ICommand _moveDown;
        public ICommand MoveDown
        {
            get
            {
                if (_moveDown == null)
                {
                    _moveDown = new RelayCommand(param => OnMoveDown());
                }

                return _moveDown;
            }
        }

        /// <summary>
        /// Processes selected rows bottom to top; two adjacent selected rows both move down, and a
        /// selected row at the bottom is left in place.
        /// </summary>
        private void OnMoveDown()
        {
            try
            {
                //Loop through all selected dynamicblocksettings and move them down one place in
                //the DynBlockSettings
                foreach (DynamicBlockSetting dynBlockSetting in
                    DynBlockSettings.Where((DynamicBlockSetting d) => { return d.IsSelected; }).Reverse().ToList())
                {
                    if (dynBlockSetting.IsSelected)
                    {
                        int index = DynBlockSettings.IndexOf(dynBlockSetting);
                        // Index Count - 1 is the bottom row and cannot go lower. Example: A, B, C
                        // with A and B selected: B moves first, giving A, C, B, then A, giving C,
                        // A, B.
                        if (index != -1 && index < DynBlockSettings.Count - 1)
                        {
                            DynBlockSettings.Move(index, index + 1);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnMoveDown", exc.Message);
            }
        }


        #endregion

        #region MoveDownDown

        private ICommand _moveDownDown;
        public ICommand MoveDownDown
        {
            get
            {
                if (_moveDownDown == null)
                {
                    _moveDownDown = new RelayCommand(param => OnMoveDownDown());
                }

                return _moveDownDown;
            }
        }

        /// <summary>
        /// Each selected row, in list order, moves to the last index, so the selected rows end at
        /// the bottom in their original order. Example: A, B, C, D with A and C selected gives B,
        /// C, D, A and then B, D, A, C. A row already last is skipped.
        /// </summary>
        private void OnMoveDownDown()
        {
            try
            {
                //Loop through all selected dynamicblocksettings and move them to the bottom of
                //the DynBlockSettings
                foreach (DynamicBlockSetting dynBlockSetting in
                    DynBlockSettings.Where((DynamicBlockSetting d) => { return d.IsSelected; }).ToList())
                {
                    if (dynBlockSetting.IsSelected)
                    {
                        int index = DynBlockSettings.IndexOf(dynBlockSetting);
                        if (index != -1 && index < DynBlockSettings.Count - 1)
                        {
                            DynBlockSettings.Move(index, DynBlockSettings.Count - 1);
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnMoveDownDown", exc.Message);
            }
        }


        #endregion

        #region OpenSHPFile

        private ICommand _openSHPFile;
        public ICommand OpenSHPFile
        {
            get
            {
                if (_openSHPFile == null)
                {
                    _openSHPFile = new RelayCommand(param => OnOpenSHPFile());
                }

                return _openSHPFile;
            }
        }

        /// <summary>
        /// Assumes the grandparent is a PointSettings. The result of GetFromFile replaces ShpAtts
        /// even when null; then the rows keep their previous attribute list and SHPFileName stays
        /// unchanged.
        /// </summary>
        private void OnOpenSHPFile()
        {
            try
            {
                PointSettings ptSettings = _parent._parent as PointSettings;
                ptSettings.ShpAtts = SHPAttributesFound.GetFromFile();
                AddSHPAttsFromPointSettings(ptSettings);
            }
            catch (System.Exception exc)
            {
                C3DRUtilities.WriteErrorMessage("OnOpenSHPFile", exc.Message);
            }
        }

        /// <summary>
        /// Every existing row gets the same SHPAttributes list object. SHPFileName is a plain
        /// auto-property, so its change notification is raised here by name for bindings to
        /// refresh.
        /// </summary>
        void AddSHPAttsFromPointSettings(PointSettings ptSettings)
        {
            if (ptSettings.ShpAtts != null)
            {
                foreach (var dynBlkSetting in DynBlockSettings)
                {
                    dynBlkSetting.SHPProperties = ptSettings.ShpAtts.SHPAttributes;
                }

                SHPFileName = ptSettings.ShpAtts.SHPFileName;
                this.NotifyPropertyChanged("SHPFileName");
            }
        }
        #endregion

        #region Properties
        public ObservableCollection<DynamicBlockSetting> DynBlockSettings { get; set; }
        public string SHPFileName { get; set; }
        /// <summary>
        /// Not serialized; it must be assigned before AddRow runs, because each new row reads its
        /// BlockRefItems.
        /// </summary>
        [XmlIgnore]
        public DrawingSettings DwgSettings { get; set; }
        #endregion
    }
}
