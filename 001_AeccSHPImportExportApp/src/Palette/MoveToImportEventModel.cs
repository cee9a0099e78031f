/*
 * Serves as the view model behind the move-to-import-event dialog. It holds two observable lists:
 * source events built from the current selection, and destination events the user can pick from.
 * It also tracks the current item chosen in each list. SHPBase.OnMoveToEvent fills both lists
 * before showing the window and later reads CurrentImportEventTo. The constructor creates both
 * lists empty, so they are never null until replaced through their setters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI.Palettes;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Creators;

namespace AeccSHPImportExportApp.Palette
{
    public class MoveToImportEventModel : BaseViewModel
    {
        #region Model properties
        public ObservableCollection<SHPImportEvent> ImportEventsTo { get; set; }
        public ObservableCollection<SHPImportEvent> ImportEventsFrom { get; set; }
        private SHPImportEvent? _currentImportEventFrom;
        public SHPImportEvent? CurrentImportEventFrom
        {
            get => _currentImportEventFrom;
            set { SetProperty(ref _currentImportEventFrom, value); }
        }
        
        private SHPImportEvent? _currentImportEventTo;
        public SHPImportEvent? CurrentImportEventTo
        {
            get => _currentImportEventTo;
            set { SetProperty(ref _currentImportEventTo, value); }
        }
        
        public MoveToImportEventModel()
        {
            ImportEventsTo = new ObservableCollection<SHPImportEvent>();
            ImportEventsFrom = new ObservableCollection<SHPImportEvent>();
        }
        
        #endregion // Model properties
                
        #region Actions
        
        private RelayCommand? _createNewImportEvent;
        public ICommand CreateNewImportEvent
        {
            get
            {
                return _createNewImportEvent ??= new RelayCommand (param => OnCreateNewImportEvent());
            }
        }
        
        /// <summary>
        /// Gathers the name of every event already in either list and hands the whole collection to
        /// the naming dialog along with its title and prompt resources.
        /// </summary>
        private void OnCreateNewImportEvent()
        {
            try
            {
                List<string> existingNames = new List<string>();
                foreach (SHPImportEvent ie in ImportEventsTo)
                {
                    existingNames.Add(ie.ImportEventName);
                }
                foreach (SHPImportEvent ie in ImportEventsFrom)
                {
                    existingNames.Add(ie.ImportEventName);
                }
                NewNameWindow renameWindow = new NewNameWindow(existingNames, Resources.Import_Event_Name, Resources.Import_event_name_);
                WindowUtility.ShowModalWindow(renameWindow);
                
                // DialogResult is nullable, so a closed or cancelled window (null or false) adds
                // nothing.
                if (renameWindow.DialogResult.HasValue && renameWindow.DialogResult.Value)
                {
                    // The new event has no parent and goes only into the destination list. It
                    // becomes the current destination, so confirming the move dialog targets it
                    // without another click.
                    SHPImportEvent newImportEvent = new SHPImportEvent(null);
                    newImportEvent.ImportEventName = renameWindow.NewName;
                    ImportEventsTo.Add(newImportEvent);
                    CurrentImportEventTo = newImportEvent;
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("CreateNewImportEvent", ex.Message);
            }
        }
        #endregion // Actions
    }
}
