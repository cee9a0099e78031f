/*
 * Code-behind for the spatial filter panel; it writes the chosen filter onto the AllSettings bound
 * as DataContext. One RadioButton_Checked handler reads the radio buttons and sets GeoFilter and
 * any boundary points for all, display, a drawn rectangle or an alignment buffer. In alignment
 * mode, the pick buttons ask FilterSettings for a station or buffer distance using the selected
 * alignment and the current setting set. Each pick stores the number on AllSettings and puts its
 * formatted text in the matching text box. On load, All is checked, and the alignment option is
 * enabled only when the settings report alignments.
 */
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Extensions;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for SpacialFilterUserControl.xaml
    /// </summary>
    public partial class SpacialFilterUserControl : UserControl
    {
        public SpacialFilterUserControl()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) return;

        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The alignment controls are enabled only while the alignment option is chosen.
            this.gridAlignStaInfo.IsEnabled = this.radioButtonFromAlign.IsChecked.Value;
            // Choosing the alignment option selects the first alignment if none is chosen, so
            // later station and buffer picks have an item to read.
            if (this.radioButtonFromAlign.IsChecked.Value)
            {
                AllSettings sets = this.DataContext as AllSettings;
                if (this.comboBoxAlign.SelectedIndex == -1)
                {
                    this.comboBoxAlign.SelectedIndex = 0;
                }
                sets.GeoFilter = GeoFilterType.Buffer;
            }
            else if (this.radioButtonDisplay.IsChecked.Value)
            {
                AllSettings sets = this.DataContext as AllSettings;
                // The display boundary is read from FilterSettings.BoundryFromDisplay at the
                // moment this option is checked.
                sets.BufferPointsList = FilterSettings.BoundryFromDisplay;
                sets.GeoFilter = GeoFilterType.Display;
            }
            else if (this.radioButtonRectang.IsChecked.Value)
            {
                Window window = Window.GetWindow(this);
                AllSettings sets = this.DataContext as AllSettings;
                // Prompts for a rectangle and stores its boundary; it reuses the Buffer filter
                // type with that point list, and no alignment, so the import keeps the rectangle.
                sets.BufferPointsList = FilterSettings.GetBoundaryFromRectangle(window);
                sets.AlignmentName = null;
                sets.GeoFilter = GeoFilterType.Buffer;
            }
            else if (this.radioButtonAll.IsChecked.Value)
            {
                AllSettings sets = this.DataContext as AllSettings;
                // Only this branch tolerates a DataContext that is not an AllSettings.
                if (sets != null)
                {
                    sets.GeoFilter = GeoFilterType.All;
                }
            }
        }

        private void buttonPickStartSta_Click(object sender, RoutedEventArgs e)
        {
            string staFormat;
            double sta = this.GetStation(out staFormat);
            // NaN means no station was obtained, and then neither the setting nor the text box
            // changes.
            if (!double.IsNaN(sta))
            {
                AllSettings sets = this.DataContext as AllSettings;
                sets.StartStation = sta;
                this.textBoxStartSta.Text = staFormat;
            }
        }

        /// <summary>
        /// This mirrors the start-station pick, but writes EndStation and its text box.
        /// </summary>
        private void textBoxPickEndSta_Click(object sender, RoutedEventArgs e)
        {
            string staFormat;
            double sta = this.GetStation(out staFormat);
            if (!double.IsNaN(sta))
            {
                AllSettings sets = this.DataContext as AllSettings;
                sets.EndStation = sta;
                this.textBoxEndSta.Text = staFormat;
            }
        }

        /// <summary>
        /// Calls FilterSettings.GetStation with the window, the selected alignment's name and the
        /// current setting set, so an alignment must be selected in comboBoxAlign.
        /// </summary>
        private double GetStation(out string staFormat)
        {
            string sta = "";
            AllSettings sets = this.DataContext as AllSettings;
            double station = FilterSettings.GetStation(Window.GetWindow(this), (this.comboBoxAlign.SelectedItem as AlignmentItem).AlignmentName, sets.CurrentSettingSet, out sta);
            staFormat = sta;
            return station;
        }

        private void comboBoxAlign_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing alignment resets the stations and their text to its full station range,
            // shown in that alignment's format.
            AlignmentItem sel = this.comboBoxAlign.SelectedItem as AlignmentItem;
            // A null selection leaves the stations and their text as they were.
            if (sel != null)
            {
                AllSettings sets = this.DataContext as AllSettings;
                sets.StartStation = sel.RawStartStation;
                sets.EndStation = sel.RawEndStation;
                this.textBoxStartSta.Text = sel.RawStartStation.GetStationString(sel.ObjId);
                this.textBoxEndSta.Text = sel.RawEndStation.GetStationString(sel.ObjId);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Checking All on each load resets the filter choice every time the control loads.
            this.radioButtonAll.IsChecked = true;
            AllSettings sets = this.DataContext as AllSettings;
            // The alignment option is enabled here and never disabled in this code, so it stays
            // enabled once alignments are found.
            if (sets != null && sets.HasAlignments())
            {
                radioButtonFromAlign.IsEnabled = true;
            }
        }

        private void buttonSelectAlign_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null name from the picker leaves AlignmentName unchanged.
            string alignmentName = FilterSettings.GetAlignment(Window.GetWindow(this));
            if (!String.IsNullOrEmpty(alignmentName))
            {
                AllSettings sets = this.DataContext as AllSettings;
                sets.AlignmentName = alignmentName;
            }
        }

        private void buttonPickBuffer_Click(object sender, RoutedEventArgs e)
        {
            AllSettings sets = this.DataContext as AllSettings;
            string alignName = (this.comboBoxAlign.SelectedItem as AlignmentItem).AlignmentName;
            string bufferFormat;
            // The buffer distance uses the selected alignment and the current setting set. As with
            // stations, NaN leaves both the setting and the text box unchanged.
            double buffer = FilterSettings.GetBufferDistance(Window.GetWindow(this), sets.CurrentSettingSet, alignName, out bufferFormat);
            if (!double.IsNaN(buffer))
            {
                sets.AlignmentBuffer = buffer;
                this.textBoxBufferRt.Text = bufferFormat;
            }
        }
    }
}
