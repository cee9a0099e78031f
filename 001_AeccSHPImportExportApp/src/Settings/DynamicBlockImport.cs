/*
 * View model for importing a block from a drawing file: it holds two import flags, the chosen file
 * path and a DynamicBlockSetting marked for block import. The OpenBlock command asks C3DRUtilities
 * for a drawing location and stores it in BlockPath, and every property raises change notification
 * through SetProperty.
 */
using System.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.UI;
using System.Windows.Input;
using System;

namespace AeccSHPImportExportApp.Settings
{
    public class DynamicBlockImport : BaseViewModel
    {
        private bool _shouldImportDWGAsBlock;
        public bool ShouldImportDWGAsBlock
        {
            get { return _shouldImportDWGAsBlock;}
            set { SetProperty(ref _shouldImportDWGAsBlock, value); }
        }
        
        private bool _shouldInsertBlock;
        public bool ShouldInsertBlock
        {
            get { return _shouldInsertBlock;}
            set { SetProperty(ref _shouldInsertBlock, value); }
        }
        
        private string _blockPath;
        public string BlockPath
        {
            get { return _blockPath;}
            set { SetProperty(ref _blockPath, value); }
        }

        /// <summary>
        /// Created on the first read with IsForBlockImport set, so a reader never sees null unless
        /// null is assigned later.
        /// </summary>
        private DynamicBlockSetting _dynBlkSetting;
        public DynamicBlockSetting DynBlockSetting
        {
            get
            {
                if (_dynBlkSetting == null)
                {
                    _dynBlkSetting = new DynamicBlockSetting();
                    _dynBlkSetting.IsForBlockImport = true;
                }
                return _dynBlkSetting;
            }
            set { SetProperty(ref _dynBlkSetting, value); }
        }

        /// <summary>
        /// Passes null to the base, so this model has no parent.
        /// </summary>
        public DynamicBlockImport() : base(null)
        {
        }
        
        private RelayCommand _openBlock;

        public ICommand OpenBlock
        {
            get
            {
                if (_openBlock == null)
                {
                    // The command parameter is ignored, and the command is built once and then
                    // reused.
                    _openBlock = new RelayCommand((param) => OnOpenBlock());
                }

                return _openBlock;
            }
        }
        
        private void OnOpenBlock()
        {
            try
            {
                // A null or empty result leaves the earlier BlockPath in place. Exceptions are
                // logged rather than rethrown.
                string blkPath = C3DRUtilities.GetDrawingLocation( );
                if ( !string.IsNullOrEmpty( blkPath ) )
                {
                    BlockPath = blkPath;
                }
            }
            catch ( System.Exception ex )
            {
                C3DRUtilities.WriteErrorMessage("OnOpenBlock", ex.Message);
            }
        }
    }
}
