/*
 * Code-behind for a settings panel whose buttons act on the SettingSet bound as its DataContext.
 * The three Select buttons only forward the click to that SettingSet's own path methods. The two
 * Edit buttons pass the current settings file name to an AeccSHPHelper editor and write back the
 * name it returns. The control keeps no state of its own, and each handler reads DataContext
 * afresh, so it works on whichever set is bound when the click happens.
 */
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.UI.Utilities;
using AeccSHPImportExportApp.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AeccSHPImportExportApp.UI.UserControls
{
    /// <summary>
    /// Interaction logic for SHPSettingsUserControl.xaml
    /// </summary>
    public partial class SHPSettingsUserControl : UserControl
    {
        public SHPSettingsUserControl()
        {
            InitializeComponent();
            if (DesignerProperties.GetIsInDesignMode(this)) return;
        }

        /// <summary>
        /// The bound SettingSet does all the work here. The cast yields null if DataContext is not
        /// a SettingSet.
        /// </summary>
        private void buttonSelectFLFile_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingSet).GetFeaturesFilePath();
        }
        private void buttonSelectPtFile_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingSet).GetCogoPointFilePath();
        }

        private void buttonSelectPropSetsFile_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SettingSet).GetPropertySetFilePath();
        }

        private void buttonEditPtFile_Click(object sender, RoutedEventArgs e)
        {
            SettingSet oSet = this.DataContext as SettingSet;
            string cogoPointSettingsFileName = AeccSHPHelper.GetPointSettings(oSet.CogoPointSettingsFileName);
            // A null or empty name from the helper leaves the stored file name untouched, so only
            // a non-empty result replaces it.
            if (!String.IsNullOrEmpty(cogoPointSettingsFileName))
            {
                oSet.CogoPointSettingsFileName = cogoPointSettingsFileName;
            }
        }

        private void buttonEditFlFile_Click(object sender, RoutedEventArgs e)
        {
            SettingSet oSet = this.DataContext as SettingSet;
            // This follows the point-file editor: the current feature-line file name is handed in,
            // and the result replaces it only when non-empty.
            string fline = AeccSHPHelper.GetFeatureLineSettings(oSet.FeatureLineSettingsFileName);
            if (!String.IsNullOrEmpty(fline))
            {
                oSet.FeatureLineSettingsFileName = fline;
            }
        }
    }
}
