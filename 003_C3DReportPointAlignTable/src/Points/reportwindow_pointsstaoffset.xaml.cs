using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using C3DReportPointAlignTable.Extensions;
using C3DReportPointAlignTable.Utilities;
using C3DReportPointAlignTable.WPFControls;

using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;

namespace C3DReportPointAlignTable.Points
{
    /// <summary>
    /// Interaction logic for ReportWindow_PointsStaOffset.xaml
    /// </summary>
    public partial class ReportWindow_PointsStaOffset : System.Windows.Window
	{
		#region Properties

		private bool IsLoading { get; set; }

		#endregion

        #region Constructors

        /// <summary>
        /// Edit option index 2 must be selected before AddHeaders runs, so the report-setting
        /// button starts out as Edit. Indexes 0 to 6 follow the item order in comboBoxEditOption:
        /// New, Copy, Edit, Delete, Export, Export All, Import. The switches below rely on that
        /// order.
        /// </summary>
        public ReportWindow_PointsStaOffset(PointsStaOffsetData cmdData, bool updateTable)
        {
            this.InitializeComponent();

            this.SourceInitialized += new EventHandler(this.Window_SourceInitialized);

            // create our view model and set the window DataContext to that.
            this.DataContext = cmdData;

            // Make sure to select 'Edit' item in the ComboBox at start up
            this.comboBoxEditOption.SelectedIndex = 2;
            // Builds the grid columns from whichever report setting is current when the window
            // opens.
            this.AddHeaders(cmdData);

            // Did we call this for an existing drawing table to update it?
            if (updateTable)
            {
                // Only the label changes. The window still closes with DialogResult true, as it
                // does for Place Table.
                this.buttonPlaceTable.Content = "Update";
            }
        }

        #endregion

        #region Overridden Functions

        private void Window_SourceInitialized(object sender, EventArgs e)
		{
			HideMinMaxButtons.HideMinMax(sender);
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Rebuilds the grid columns from CurrentReportSetting, one text column per header, bound
		/// by the header's key property name. Clearing first keeps a second call from duplicating
		/// columns.
		/// </summary>
		private void AddHeaders(PointsStaOffsetData cmdData)
        {
            cmdData.SortData();
            this.dataGridPointInfo.Columns.Clear();       
            
            foreach (HeaderInformation hInfo in cmdData.CurrentReportSetting.HeaderInfo)
            {
                System.Windows.Data.Binding bndng = new System.Windows.Data.Binding(hInfo.GetKeyPropertyName());
                System.Windows.Controls.DataGridTextColumn colPropName = new System.Windows.Controls.DataGridTextColumn
                {
                    Header = hInfo.Header,
                    Binding = bndng
                };
                this.dataGridPointInfo.Columns.Add(colPropName);
            }
        }

        private void buttonSelectAlign1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The pick runs before the wait cursor is set, so the cursor is overridden only while
            // the alignment data is recalculated. The using block ends the override even if
            // UpdateAlignment throws.
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(this))
            {
                cmdData.PickAlignment(1);
            }
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(1);
            }
        }

        private void buttonSelectAlign2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(this))
            {
                cmdData.PickAlignment(2);
            }
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(2);
            }
        }

        private void buttonSelectAlign3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(this))
            {
                cmdData.PickAlignment(3);
            }
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(3);
            }
        }

        private void comboBoxAlign1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any selection change in this combo recalculates alignment slot 1. The slot numbers 1
            // to 3 match the three combos and buttons.
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(1);
            }
        }

        private void comboBoxAlign2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(2);
            }
        }

        private void comboBoxAlign3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.UpdateAlignment(3);
            }
        }

        /// <summary>
        /// The groups are picked first, with the normal cursor, and processed under the wait
        /// cursor.
        /// </summary>
        private void buttonByPointGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            List<Civil3DItem> selectedPtGroupItms = cmdData.PickPointGroups();
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.ProcessPointGroups(selectedPtGroupItms);
            }
        }

        private void buttonBySelection_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            List<Civil3DItem> selectedPtItems;
            using (ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.StartUserInteraction(this))
            {
                selectedPtItems = cmdData.PickPoints();
            }
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                cmdData.ProcessSelectedPoints(selectedPtItems);
            }
        }

        /// <summary>
        /// SelectedItems is copied into a separate list so RemovePoints works on a snapshot. The
        /// grid's selection can change as rows leave it. An empty selection passes an empty list.
        /// </summary>
        private void buttonPtErase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            List<object> selectedObjs = new List<object>();
            foreach (object selItemRow in this.dataGridPointInfo.SelectedItems)
            {
                selectedObjs.Add(selItemRow);
            }
            cmdData.RemovePoints(selectedObjs);
        }

        /// <summary>
        /// The caller decides between placing and updating the table from DialogResult.
        /// </summary>
        private void buttonPlaceTable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion

        #region Editing Options

        /// <summary>
        /// General function to process different item selections
        /// </summary>
        private void ProcessItemSelection()
        {
            // While IsLoading is true, nothing is done.
            if (this.IsLoading)
            {
                return;
            }

            // reset the current report
            ReportSetting reportSetting = null;
            bool shouldReturn = false;

            PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
            // The names are taken before any change. They make the names for New and Copy
            // distinct, and they are passed to the editor and to Import.
            List<string> existingNames = cmdData.ReportSettings.Select(x => x.Name).ToList();

            // Process the item selected from the edit combobox item, which includes:
            // 1. New item => Creates a new report setting and assigns to the reportSetting variable
            // 2. Copy item => Creates a copy of the current report and assigns to the reportSetting variable
            // 3. Edit item => Assigns the current report setting to the reportSetting variable
            // 4. Delete item => Removes the current report setting from the report settings. It also sets the current report setting to the prior report setting
            // 5. Export Current Selection => Exports the current report setting
            // 6. Export All items => Exports all report settings
            // 7. Import items => Import report settings
            // These item selections will set the reportSetting, which will be used in the editting window.
            this.ProcessItemSelected(ref reportSetting, ref shouldReturn, cmdData, existingNames);
            // The current setting may have changed, for example after a Delete or an Import, so
            // the columns are rebuilt even though no editor is shown.
            if (shouldReturn)
            {
                this.AddHeaders(cmdData);
                return;
            }
            
            // Show the window for editting the report settings.  Changes to the reportSetting will be processed on committing new 
            // report setting values in the report settings window
            ReportSettingsWindow reportSttngWndw = new ReportSettingsWindow(reportSetting, existingNames);
            
            // If the user completes their edits without canceling, then process the changes
            if (PointsStaOffsetApplication.ShowModalWindow(reportSttngWndw) == true)
            {
                using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
                {
                    this.ProcessReportSettingChanges(reportSetting, cmdData, reportSttngWndw);
                }
            }
        }

        /// <summary>
        /// Process the results from ReportSetting Editting window
        /// </summary>
        /// <param name="currentStting"></param>
        /// <param name="cmdData"></param>
        /// <param name="reportSttngWndw"></param>
        private void ProcessReportSettingChanges(ReportSetting currentStting, PointsStaOffsetData cmdData, ReportSettingsWindow reportSttngWndw)
        {
            switch (this.comboBoxEditOption.SelectedIndex)
            {
                case 0: // New Report Setting
                    // add the new report
                    cmdData.ReportSettings.Add(reportSttngWndw.ReportSettingEditted);
                    cmdData.CurrentReportSetting = reportSttngWndw.ReportSettingEditted;
                    break;
                case 1: // Copy Current Setting
                    // Add the new copied styles and set the current style to the the edited version - The changes in Report Setting Editting Window 
                    // by the user (e.g. name change) and adds it to the report settings
                    cmdData.ReportSettings.Add(reportSttngWndw.ReportSettingEditted);
                    cmdData.CurrentReportSetting = reportSttngWndw.ReportSettingEditted;
                    break;
                // The edited setting replaces the old one at the same position, so the list order
                // holds until SortSettingSets runs.
                case 2: // Edit Report Setting
                    // Modify the existing select report Setting - There will be changes in Report Setting Editting Window.  
                    // currentStting is the object in Report Setting Editting Window which is same as ReportSettingEditted
                    int indxCrntRef = cmdData.ReportSettings.IndexOf(currentStting);
                    currentStting = reportSttngWndw.ReportSettingEditted;
                    cmdData.ReportSettings[indxCrntRef] = currentStting;
                    cmdData.CurrentReportSetting = currentStting;
                    break;
                case 3: // Delete Report Setting
                    // this was processed in 'ProcessItemSelection'; 
                    break;
                case 4: // Export Report Setting
                    // this was processed in 'ProcessItemSelection'; 
                    break;
                case 5: // Export all Report Setting
                    // this was processed in 'ProcessItemSelection'; 
                    break;
                case 6: // Import Report Setting
                    // this was processed in 'ProcessItemSelection'; 
                    break;
            }
            // Columns are rebuilt last, after the collection is sorted, so they come from the
            // updated current setting.
            cmdData.AddMissingPointData();
            cmdData.SortSettingSets();
            AddHeaders(cmdData);
        }

        /// <summary>
        /// Process the item selected from the edit combobox item, which includes:
        /// 1. New item => Creates a new report setting
        /// 2. Copy item => Creates a copy of the current report and assigns to the reportSetting variable
        /// 3. Edit item => Assigns the current report setting to the reportSetting variable
        /// 4. Delete item => Removes the current report setting from the report settings. It also sets the current report setting to the prior report setting
        /// 5. Export Current Selection => Exports the current report setting
        /// 6. Export All Items => Exports all report settings
        /// 7. Import Items => Import report settings
        /// These item selections will set the reportSetting, which will be used in the editting window.
        /// </summary>
        /// <param name="currentStting"></param>
        /// <param name="shouldReturn"></param>
        /// <param name="cmdData"></param>
        /// <param name="existingNames"></param>
        private void ProcessItemSelected(ref ReportSetting currentStting, ref bool shouldReturn, PointsStaOffsetData cmdData, List<string> existingNames)
        {
            // Each case either prepares currentStting for the editor or finishes the action here
            // and sets shouldReturn.
            switch (this.comboBoxEditOption.SelectedIndex)
            {
                case 0: // New Report Setting
                    // Create a new 'ReportSetting' but don't add it to the collection
                    // - add later after getting report header properties and communiting to the object

                    // create the default report setting
                    currentStting = ReportSetting.CreateDefaultReportSetting(cmdData);

                    // create a new 'Name' for the Report Setting
                    string newStngName = "New Setting".CheckNameAndIncrement(existingNames);
                    currentStting.Name = newStngName;

                    break;
                case 1: // Copy Current Setting
                    // Create a copy of the current 'ReportSetting' but don't add it to the collection
                    // - add later after getting report header properties and commiting to the object
                    ReportSetting currStngCopy = this.comboBoxReportSettings.SelectedItem as ReportSetting;
                    currentStting = currStngCopy.GetCopy();

                    // create a new 'Name' for the Report Setting
                    string cpySettingName = currentStting.Name.CheckNameAndIncrement(existingNames);
                    currentStting.Name = cpySettingName;
                    break;
                case 2: // Edit Report Setting
                    currentStting = cmdData.CurrentReportSetting;
                    break;
                case 3: // Delete Report Setting
                    // The index is read before Remove, because removal shifts the later items.
                    // Example: with A, B, C, deleting C (index 2) makes B current. Deleting A
                    // (index 0) also makes B current, since B is now at index 0.
                    int idx = this.comboBoxReportSettings.SelectedIndex;
                    currentStting = this.comboBoxReportSettings.SelectedItem as ReportSetting;
                    cmdData.ReportSettings.Remove(currentStting);
                    // A placeholder is added when the list empties, so the combo and the grid
                    // always have a current setting.
                    if (cmdData.ReportSettings.Count == 0)
                    {
                        ReportSetting reportSetting = new ReportSetting();
                        reportSetting.Name = "New Setting";
                        cmdData.ReportSettings.Add(reportSetting);
                        cmdData.CurrentReportSetting = reportSetting;
                    }
                    else if (idx == 0)
                    {
                        cmdData.CurrentReportSetting = cmdData.ReportSettings[0];
                    }
                    else
                    {
                        cmdData.CurrentReportSetting = cmdData.ReportSettings[idx - 1];
                    }
                    shouldReturn = true;
                    break;
                case 4: // Export Current Report Setting
                    currentStting = this.comboBoxReportSettings.SelectedItem as ReportSetting;
                    currentStting.Export();
                    shouldReturn = true;
                    break;
                case 5: // Export All Report Settings
                    ReportSetting.Export(cmdData.ReportSettings);
                    shouldReturn = true;
                    break;
                case 6: // Import Report Setting
                    // Import is given the names already in use.
                    cmdData.ImportSettings(existingNames);
                    shouldReturn = true;
                    break;
                // This also covers index -1, when no edit option is selected.
                default:
                    // invalid selection
                    shouldReturn = true;
                    break;
            }
        }

        #endregion

        #region User Desires To Edit Ref

        /// <summary>
        /// A preview mouse-down is handled because SelectionChanged would not fire when the already
        /// selected option is chosen again. SelectedIndex is set first, because
        /// ProcessItemSelection reads it.
        /// </summary>
        private void newItem_PreviewMouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 0;
            // The button image follows the option, and a later click on that button repeats the
            // same action.
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void copyItem_PreviewMouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 1;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void editItem_PreviewMouseLeftButtonDown(object sender, System.Windows.RoutedEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 2;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void deleteItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 3;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void exportCurrentSelection_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 4;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void exportAllCurrentSelection_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 5;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void importSettingSet_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.comboBoxEditOption.SelectedIndex = 6;
            this.setButtonImage(this.comboBoxEditOption.SelectedIndex);
            this.ProcessItemSelection();
        }

        /// <summary>
        /// Set the image for the comboBoxEditOption combobox
        /// </summary>
        /// <param name="sel"></param>
        private void setButtonImage(int sel)
        {
            switch (sel)
            {
                case 0:
                    this.buttonCurrentItem.Content = this.FindResource("CreateNewBitmap");
                    break;
                case 1:
                    this.buttonCurrentItem.Content = this.FindResource("CreateCopyBitmap");
                    break;
                case 2:
                    this.buttonCurrentItem.Content = this.FindResource("EditBitmap");
                    break;
                case 3:
                    this.buttonCurrentItem.Content = this.FindResource("DeleteSettingBitmap");
                    break;
                case 4:
                    this.buttonCurrentItem.Content = this.FindResource("Landxml_exportBitmap");
                    break;
                case 5:
                    this.buttonCurrentItem.Content = this.FindResource("Export_to_land_xmlBitmap");
                    break;
                case 6:
                    this.buttonCurrentItem.Content = this.FindResource("Land_xml_importBitmap");
                    break;
            }
            this.buttonCurrentItem.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.buttonCurrentItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
        }

        #endregion

        #region Other

        /// <summary>
        /// Only a newly selected item rebuilds the columns. A selection that is only cleared, with
        /// no item added, is ignored.
        /// </summary>
        private void comboBoxReportSettings_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // check for an added item
            if (e.AddedItems.Count > 0)
            {
                PointsStaOffsetData cmdData = this.DataContext as PointsStaOffsetData;
                // Reset the columns and set the new selected report settings
                this.dataGridPointInfo.Columns.Clear();
                this.AddHeaders(cmdData);
            }
        }

        /// <summary>
        /// Handle the click from the Report Setting button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonReportSetting_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ProcessItemSelection();
        }

        private void buttonHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplicationServices.Application.InvokeHelp(null,
                "IDH_AECC_PAT_CREATE_POINT_ALIGNMENT_TABLE_DLG");
        }

        #endregion
    }
}
