/*
 * Drives a split button that manages the setting sets held by the AllSettings bound as
 * DataContext. Each menu item sets the edit combo's index, swaps the button image to match, then
 * runs ProcessItemSelection; clicking the button itself reruns whichever index is current. New,
 * copy and edit (indices 0–2) open a modal settings window, and a new or copied set joins the list
 * only if that window returns true. Delete, export one, export all and import (3–6) act at once
 * and return early. When the main combo's selection changes, the working logical query is moved
 * between the previous and the newly chosen set.
 */
using AeccSHPImportExportApp.Controls.Charts;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI.Utilities;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for SelectSHPSettingUserControl.xaml
    /// </summary>
    public partial class SelectSHPSettingUserControl : UserControl
    {
        /// <summary>
        /// True only while the constructor sets the default index; ProcessItemSelection returns at
        /// once while it is set.
        /// </summary>
        bool IsLoading { get; set; }
        /// <summary>
        /// The set that was current before the last selection change. It starts null, so the first
        /// change stores no query back into any set.
        /// </summary>
        SettingSet PrevSettingSet { get; set; }
        public SelectSHPSettingUserControl()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            this.IsLoading = true;
            // Because the edit action is the default, clicking the button before any menu choice
            // opens the selected set for editing.
            comboBoxSHPSettingsEdit.SelectedIndex = 2; // EDIT
            this.setButtonImage(2);
            this.IsLoading = false;
        }

        private void ProcessItemSelection()
        {
            if (this.IsLoading)
            {
                return;
            }
            SettingSet currSS = null;
            bool done = false;
            AllSettings allSets = this.DataContext as AllSettings;
            // The names are captured before anything changes. They feed the name checks for new
            // and copied sets, the settings window and the import.
            List<string> nameList = allSets.SettingSets.Select(x => x.Name).ToList();
            switch (this.comboBoxSHPSettingsEdit.SelectedIndex)
            {
                case 0: // creating new
                    currSS = new SettingSet();
                    // The resource default name is checked against the existing names, and the
                    // result becomes the new set's name.
                    string result = AeccSHPImportExportApp.Properties.Resources.New_Setting.CheckNameAndIncrement(nameList);
                    currSS.Name = result;
                    currSS.LoadDefaults();
                    break;
                case 1: // creating copy
                    // The copy is built from the set chosen in the main combo and is not in the
                    // list yet; it is added only if the window is confirmed.
                    currSS = (comboBoxSHPSettings.SelectedItem as SettingSet).GetCopy();
                    string result2 = currSS.Name.CheckNameAndIncrement(nameList);
                    currSS.Name = result2;
                    break;
                case 2: // editing
                    // Editing passes the listed set itself rather than a copy, and the confirmed
                    // branch adds nothing for it.
                    currSS = comboBoxSHPSettings.SelectedItem as SettingSet;
                    break;
                case 3: // deleting
                    // The index is captured before removal so that a neighbour can be chosen
                    // afterwards.
                    int prevSelIndex = comboBoxSHPSettings.SelectedIndex;
                    currSS = comboBoxSHPSettings.SelectedItem as SettingSet;
                    allSets.SettingSets.Remove(currSS);
                    // The list is never left empty: deleting the last set replaces it with a fresh
                    // default set named from the resource.
                    if (allSets.SettingSets.Count == 0)
                    {
                        SettingSet ss = new SettingSet();
                        ss.Name = AeccSHPImportExportApp.Properties.Resources.New_Setting;
                        ss.LoadDefaults();
                        allSets.SettingSets.Add(ss);
                        allSets.CurrentSettingSet = ss;
                    }
                    else if (prevSelIndex == 0)
                    {
                        allSets.CurrentSettingSet = allSets.SettingSets[0];
                    }
                    else
                    {
                        // The set just above the removed one becomes current. For example,
                        // deleting index 3 of 5 selects the item now at index 2, while deleting
                        // index 0 selects the new first item.
                        allSets.CurrentSettingSet = allSets.SettingSets[prevSelIndex - 1];
                    }
                    // done marks actions that finish without opening the settings window.
                    done = true;
                    break;
                case 4: // export current one
                    currSS = comboBoxSHPSettings.SelectedItem as SettingSet;
                    currSS.Export();
                    done = true;
                    break;
                case 5: // export all
                    SettingSet.Export(allSets.SettingSets);
                    done = true;
                    break;
                case 6:  // import
                    allSets.ImportSettingSets(nameList);
                    done = true;
                    break;
                default:
                    done = true;
                    break;
            }
            if (done)
            {
                return;
            }
            // Only new, copy and edit reach this point, and the window receives the names captured
            // before any change.
            SHPSettingsWindow window = new SHPSettingsWindow(currSS, nameList);
            bool? ret = WindowUtility.ShowModalWindow(window);
            // A false or null result discards a new set or copy, since it was never added to the
            // list.
            if (ret == true)
            {
                switch (this.comboBoxSHPSettingsEdit.SelectedIndex)
                {
                    case 0:  // new
                        allSets.SettingSets.Add(currSS);
                        allSets.CurrentSettingSet = currSS;
                        break;
                    case 1: // copying
                        allSets.SettingSets.Add(currSS);
                        allSets.CurrentSettingSet = currSS;
                        break;
                    case 2: // editing
                        break;
                    case 3: // deleting
                        break;
                    case 4:
                        break;
                    case 5:
                        break;
                    case 6:
                        break;
                }
                // SortSettingSets runs after every confirmed window, including plain edits where
                // nothing was added.
                allSets.SortSettingSets();
            }
        }

        /// <summary>
        /// Each menu handler takes the same three steps: set the edit index, update the button
        /// image, then run the action. The index stays set, so the main button repeats that action
        /// later.
        /// </summary>
        private void newItem_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 0;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void copyItem_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 1;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void editItem_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 2;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void deleteItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 3;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void exportCurrentSelection_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 4;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void exportAllCurrentSelection_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 5;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void importSettingSet_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            comboBoxSHPSettingsEdit.SelectedIndex = 6;
            this.setButtonImage(comboBoxSHPSettingsEdit.SelectedIndex);
            this.ProcessItemSelection();
        }

        private void comboBoxSHPSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a selection that adds an item moves queries; a change that only removes one is
            // ignored.
            if (e.AddedItems.Count > 0)
            {
                AllSettings sets = this.DataContext as AllSettings;
                // The working query is copied before it is replaced, so the old set can still
                // receive it below.
                LogicalQueryHolder curQueryHldr = sets.CurrentLogicalQueryHldr.CopyTo();

                sets.CurrentLogicalQueryHldr = sets.CurrentSettingSet.LogicalQueryHldr.CopyTo();
                if (this.PrevSettingSet != null)
                {
                    // The new set takes over the previous set's UseLogicalQuery flag, so the
                    // on/off choice carries across a switch.
                    sets.CurrentSettingSet.UseLogicalQuery = this.PrevSettingSet.UseLogicalQuery;
                    if (sets.ShouldSaveQueries)
                    {
                        // Empty queries are dropped before the working query is stored back into
                        // the set it was built for, and only when ShouldSaveQueries is set.
                        curQueryHldr.CleanupEmptyQueries();
                        this.PrevSettingSet.LogicalQueryHldr = curQueryHldr.CopyTo();
                    }
                }
                this.PrevSettingSet = sets.CurrentSettingSet;
            }
        }

        /// <summary>
        /// This repeats whichever action index was last chosen, or the edit action if none was
        /// chosen.
        /// </summary>
        private void buttonSHPSetting_Click(object sender, EventArgs e)
        {
            this.ProcessItemSelection();
        }

        /// <summary>
        /// Maps each action index to its bitmap resource. An index outside 0–6 keeps the current
        /// content, but it is still recentred.
        /// </summary>
        private void setButtonImage(int sel)
        {
            switch (sel)
            {
                case 0: this.buttonAddFiles.Content = this.FindResource("CreateNewBitmap"); break;
                case 1: this.buttonAddFiles.Content = this.FindResource("CreateCopyBitmap"); break;
                case 2: this.buttonAddFiles.Content = this.FindResource("EditBitmap"); break;
                case 3: this.buttonAddFiles.Content = this.FindResource("DeleteSettingBitmap"); break;
                case 4: this.buttonAddFiles.Content = this.FindResource("Landxml_exportBitmap"); break;
                case 5: this.buttonAddFiles.Content = this.FindResource("Export_to_land_xmlBitmap"); break;
                case 6: this.buttonAddFiles.Content = this.FindResource("Land_xml_importBitmap"); break;
            }
            this.buttonAddFiles.VerticalContentAlignment = VerticalAlignment.Center;
            this.buttonAddFiles.HorizontalContentAlignment = HorizontalAlignment.Center;

        }
    }
}
