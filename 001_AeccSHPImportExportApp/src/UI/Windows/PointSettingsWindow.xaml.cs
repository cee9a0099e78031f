/*
 * Runs a WPF dialog for editing a PointSettings object, whose CogoPointSettings rows are
 * PointSetting entries shown in a DataGrid. Most optional columns work the same way. Clicking a
 * checkbox either clears that value on every selected row, keeping it in PrevValues, or opens a
 * picker seeded with the current or previous value. OK in the picker writes the result to every
 * selected row; Cancel sets the clicked row's Use flag from whether a value remains. DwgSettings
 * supplies drawing layers, key sets, styles and property-set data, while ShpAtts, read from an SHP
 * file, supplies attribute names. The file buttons may swap in a new PointSettings as DataContext
 * and retitle the window.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AeccSHPImportExportApp.UI.Windows
{
    /// <summary>
    /// Interaction logic for PointSettingsWindow.xaml
    /// </summary>
    public partial class PointSettingsWindow : Window
    {
        /// <summary>
        /// Fixed prefix of the window title. The New, Open, Save and Save As buttons append the
        /// current FileNameAndPath to it.
        /// </summary>
        public string TitleStart = Properties.Resources.SHP_Point_Settings____File_;
        /// <summary>
        /// The PointSettings passed in becomes the DataContext, and every handler reads it back
        /// with an "as PointSettings" cast. IsLoading starts true, so the checkbox click handlers
        /// return early until ContentRendered clears it.
        /// </summary>
        public PointSettingsWindow(PointSettings ptSettings, DrawingSettings dwgSttngs)
        {
            InitializeComponent();
            // SourceInitialized fires once the native window handle exists, which is the earliest
            // point at which HideMinMax can act on the window.
            SourceInitialized += Window_SourceInitialized;
            IsLoading = true;
            this.DataContext = ptSettings;

            DwgSettings = dwgSttngs;
        }

        /// <summary>
        /// Drawing-side data: Layers, DescKeySets, PointStyles, PointLabelStyles and PropSetDWGInfo
        /// feed the pickers, and CreateLayer makes a layer typed in the layer picker.
        /// </summary>
        DrawingSettings DwgSettings { get; set; }
        /// <summary>
        /// True from construction until ContentRendered; only the checkbox handlers that open
        /// pickers check it.
        /// </summary>
        bool IsLoading { get; set; }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            NativeMethods.HideMinMax(sender);
        }

        /// <summary>
        /// Copies a finished text edit from one cell to every selected row, so typing in one row
        /// sets Name, SHP file name format or Priority on all of them. Editors that are not a
        /// TextBox are ignored.
        /// </summary>
        private void dg_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            var editor = e.EditingElement as TextBox;

            if (editor == null)
            {
                return;
            }

            // Columns are identified by matching header text against resource strings. If a
            // header's text stops matching its resource, edits in that column reach only the bound
            // row and not the rest of the selection.
            if (e.Column.Header.ToString() == Properties.Resources.Point_Setting_Name)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    (item as PointSetting).Name = editor.Text;
                }
            }

            if (e.Column.Header.ToString() == Properties.Resources._SHP_File_Name)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    (item as PointSetting).SHPFileNameFormat = editor.Text;
                }
            }

            // Priority is written only when the text parses as an Int32. For example "12" sets 12
            // on every selected row, while "abc" or "" leaves each row's Priority unchanged. The
            // same text is parsed again for each row.
            if (e.Column.Header.ToString() == Properties.Resources.Priority)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    int priority;
                    if (Int32.TryParse(editor.Text, out priority))
                    {
                        (item as PointSetting).Priority = priority;
                    }
                }
            }
        }

        /// <summary>
        /// Unchecking clears the layer on every selected row and keeps the old name in
        /// PrevValues.LayerName, so checking again can offer it. Checking opens the layer picker
        /// for the clicked row.
        /// </summary>
        private void checkBoxLayer_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            // When IsUserMultiSelect reports true the click does nothing further, and the checkbox
            // state is left to its binding.
            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            // Runs before SelectedItems is read, so the loops below act on the selection that
            // FixRowSelection leaves. The out index is not read afterward.
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;
            // IsChecked is read as the state after the click; the .Value access assumes a
            // two-state checkbox with a non-null value.
            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseLayerName = checkBox.IsChecked.Value;
                    // The name is stashed before it is cleared. Reversing these two lines would
                    // store "" and lose the name that GetLayerName later offers.
                    dataItem.PrevValues.LayerName = dataItem.LayerName;
                    dataItem.LayerName = "";
                }
                return;
            }

            GetLayerName(data);
        }
        /// <summary>
        /// Seeds the picker with the row's LayerName or, when that is empty, with
        /// PrevValues.LayerName. If neither is set, or no layer in DwgSettings.Layers has that
        /// name, nothing is preselected. Only this picker passes ExistingNames, because it is the
        /// only one here that accepts a new name.
        /// </summary>
        private void GetLayerName(PointSetting data)
        {
            string lyrName = "";
            if (string.IsNullOrEmpty(data.LayerName))
            {
                //use previous name
                if (!string.IsNullOrEmpty(data.PrevValues.LayerName))
                {
                    lyrName = data.PrevValues.LayerName;
                }
            }
            else
            {
                lyrName = data.LayerName;
            }

            object currentText = null;

            // The first layer whose LayerName equals the seed becomes the preselected item;
            // comparison is exact and case-sensitive string equality.
            var list = (from l in DwgSettings.Layers
                        where l.LayerName == lyrName
                        select l).ToList();

            if (list.Count > 0)
            {
                currentText = list.First();
            }

            var items = (from l in DwgSettings.Layers
                         select l.LayerName).ToList();

            // SelectedValuePath names the property on each item that the picker treats as its
            // value; Items is a fresh list copied from the drawing layers.
            var window = new SelectItemWindow(new SelectItemModel(SelectItemType.Layer)
            {
                Title = Properties.Resources.SHP_Select_Layer,
                LabelContent = Properties.Resources.Layer_Name,
                Items = new List<object>(DwgSettings.Layers),
                SelectedValuePath = "LayerName",
                SelectedItem = currentText,
                ExistingNames = items,
            });
            if (WindowUtility.ShowModalWindow(window))
            {
                // A name typed as new is turned into a drawing layer first, and that layer
                // replaces ItemToUse. The loop below therefore stores the created layer's ToString
                // text.
                if (window.IsNew)
                {
                    window.ItemToUse = DwgSettings.CreateLayer(window.NewName);
                }

                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseLayerName = true;
                    // The stored text is whatever ToString returns for the chosen item, so the
                    // picker's item types decide what ends up in LayerName.
                    dataItem.LayerName = window.ItemToUse.ToString();
                }
            }
            else
            {
                // On Cancel the flag follows the remaining value. After an uncheck has cleared
                // LayerName, checking and then cancelling leaves the box unchecked again.
                data.UseLayerName = !string.IsNullOrEmpty(data.LayerName);
            }
        }
        /// <summary>
        /// A description key belongs to a key set, so unchecking the set clears both the set name
        /// and the key name on every selected row. Both names are kept in PrevValues.
        /// </summary>
        private void checkBoxDescKeySetName_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseDescKeySetName = false;
                    dataItem.UseDescKeyName = false;
                    dataItem.PrevValues.DescriptionKeySetName = dataItem.DescriptionKeySetName;
                    dataItem.PrevValues.DescriptionKeyName = dataItem.DescriptionKeyName;
                    dataItem.DescriptionKeySetName = "";
                    dataItem.DescriptionKeyName = "";
                }
                return;
            }

            GetDescKeySetName(data);
        }

        /// <summary>
        /// Seeds the key-set picker from DescriptionKeySetName or PrevValues.DescriptionKeySetName.
        /// On OK it also turns the key column back on and restores each row's
        /// PrevValues.DescriptionKeyName, which may be empty.
        /// </summary>
        private void GetDescKeySetName(PointSetting data)
        {
            string descKeySetName = "";
            if (string.IsNullOrEmpty(data.DescriptionKeySetName))
            {
                //use previous name
                if (!string.IsNullOrEmpty(data.PrevValues.DescriptionKeySetName))
                {
                    descKeySetName = data.PrevValues.DescriptionKeySetName;
                }
            }
            else
            {
                descKeySetName = data.DescriptionKeySetName;
            }

            object currentText = null;

            // Exact-name lookup into the drawing's key sets. No match means the picker opens with
            // nothing selected.
            var list = (from l in DwgSettings.DescKeySets
                        where l.KeySetName == descKeySetName
                        select l).ToList();

            if (list.Count > 0)
            {
                currentText = list.First();
            }

            var window = new SelectItemWindow(new SelectItemModel(SelectItemType.DescriptionKeySet)
            {
                Title = Properties.Resources.SHP_Select_Description_Key_Set,
                LabelContent = Properties.Resources.Description_Key_Set,
                Items = new List<object>(DwgSettings.DescKeySets),
                SelectedValuePath = "KeySetName",
                SelectedItem = currentText,
                ExistingNames = null,
            });
            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseDescKeySetName = true;
                    dataItem.DescriptionKeySetName = window.ItemToUse.ToString();

                    dataItem.UseDescKeyName = true;
                    // Restores the key that was stashed when the set was last unchecked, keeping
                    // set and key paired after a re-check.
                    dataItem.DescriptionKeyName = dataItem.PrevValues.DescriptionKeyName;
                }
            }
            else
            {
                // Cancel leaves the set flag on only if the row still has a set name.
                // GetDescKeyName relies on this flag to decide whether to go on.
                data.UseDescKeySetName = !string.IsNullOrEmpty(data.DescriptionKeySetName);
            }
        }

        /// <summary>
        /// Unchecking clears only the key name and leaves the key set in place. Each selected row's
        /// PrevValues.DescriptionKeyName is set from the clicked row's key name, not from its own.
        /// </summary>
        private void checkBoxDescKeyName_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;
            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseDescKeyName = checkBox.IsChecked.Value;
                    dataItem.PrevValues.DescriptionKeyName = data.DescriptionKeyName;
                    dataItem.DescriptionKeyName = "";
                }
                return;
            }

            GetDescKeyName(data);
        }

        /// <summary>
        /// A key can only be picked inside a set, so when the set column is off the key-set picker
        /// runs first. If that ends with the set flag still off, for example on Cancel with no set
        /// name, no key picker opens.
        /// </summary>
        private void GetDescKeyName(PointSetting data)
        {
            if (!data.UseDescKeySetName)
            {
                GetDescKeySetName(data);

                if (!data.UseDescKeySetName)
                {
                    return;
                }
            }

            // With no description key sets in the drawing there is nothing to list, so the method
            // returns without opening a picker.
            if (DwgSettings.DescKeySets.Count == 0)
            {
                return;
            }

            DescriptionKeySetItem descKeySet = null;

            // Uses the set named on the clicked row, falling back to the drawing's first set. For
            // example, a row whose set name no longer exists in the drawing lists the keys of the
            // first set.
            var keySets = (from l in DwgSettings.DescKeySets
                           where l.KeySetName == data.DescriptionKeySetName
                           select l).ToList();

            if (keySets.Count > 0)
            {
                descKeySet = keySets.First();
            }
            else
            {
                descKeySet = DwgSettings.DescKeySets.First();
            }

            // Same seeding rule as the other pickers: current key name, else the stashed previous
            // one, else "".
            string descKeyName = "";
            if (string.IsNullOrEmpty(data.DescriptionKeyName))
            {
                //use previous name
                if (!string.IsNullOrEmpty(data.PrevValues.DescriptionKeyName))
                {
                    descKeyName = data.PrevValues.DescriptionKeyName;
                }
            }
            else
            {
                descKeyName = data.DescriptionKeyName;
            }

            object currentText = null;

            var list = (from l in descKeySet.Keys
                        where l.DescriptionKeyName == descKeyName
                        select l).ToList();

            if (list.Count > 0)
            {
                currentText = list.First();
            }

            var window = new SelectItemWindow(new SelectItemModel(SelectItemType.DescriptionKey)
            {
                Title = Properties.Resources.SHP_Select_Description_Key,
                LabelContent = Properties.Resources.Description_Key,
                Items = new List<object>(descKeySet.Keys),
                SelectedValuePath = "DescriptionKeyName",
                SelectedItem = currentText,
                ExistingNames = null,
            });

            // On OK the chosen key goes to every selected row, but their DescriptionKeySetName
            // values are not changed here.
            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseDescKeyName = true;
                    dataItem.DescriptionKeyName = window.ItemToUse.ToString();
                }
            }
            else
            {
                data.UseDescKeyName = !string.IsNullOrEmpty(data.DescriptionKeyName);
            }
        }

        /// <summary>
        /// Unchecking clears NameFormat on every selected row, storing the clicked row's format as
        /// each row's PrevValues.NameFormat. Checking opens the name template editor.
        /// </summary>
        private void checkBoxNameFormat_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseNameFormat = checkBox.IsChecked.Value;
                    dataItem.PrevValues.NameFormat = data.NameFormat;
                    dataItem.NameFormat = "";
                }
                return;
            }

            GetNameFormat(data);
        }

        /// <summary>
        /// Builds the template's field list as "Next Counter", "Style Name", then any SHP attribute
        /// names. The seed is NameFormat, else PrevValues.NameFormat. On OK, FormatToUse replaces
        /// NameFormat on every selected row and turns its flag on.
        /// </summary>
        private void GetNameFormat(PointSetting data)
        {
            var propFields = new List<string>();
            propFields.Add("Next Counter");
            propFields.Add("Style Name");

            // Attribute names are appended after the two fixed fields, so those two stay first in
            // the list.
            CollectFoundAtts(propFields);

            string currentText = "";
            if (string.IsNullOrEmpty(data.NameFormat))
            {
                //use previous query
                if (!string.IsNullOrEmpty(data.PrevValues.NameFormat))
                {
                    currentText = data.PrevValues.NameFormat;
                }
            }
            else
            {
                currentText = data.NameFormat;
            }

            var window = new TemplateWindow(new NameTemplateModel(propFields, currentText));

            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseNameFormat = true;
                    dataItem.NameFormat = window.FormatToUse;
                }
            }
            else
            {
                data.UseNameFormat = !string.IsNullOrEmpty(data.NameFormat);
            }
        }

        /// <summary>
        /// Appends the attribute names found in the loaded SHP file to the caller's list, keeping
        /// entries already in it. When no file has been read, ShpAtts is null and the list is left
        /// as it was.
        /// </summary>
        private void CollectFoundAtts(List<string> propFields)
        {
            var pointSettings = base.DataContext as PointSettings;
            if (pointSettings.ShpAtts != null)
            {
                foreach (var att in pointSettings.ShpAtts.SHPAttributes)
                {
                    propFields.Add(att.AttributeName);
                }
            }
        }

        private void checkBoxRawDescFormat_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseRawDescriptionFormat = checkBox.IsChecked.Value;
                    dataItem.PrevValues.RawDescriptionFormat = dataItem.RawDescriptionFormat;
                    dataItem.RawDescriptionFormat = "";
                }
                return;
            }

            GetRawDescFormat(data);
        }

        /// <summary>
        /// Offers the SHP attribute names plus a description-key field for building the raw
        /// description. On OK the template result goes to every selected row.
        /// </summary>
        private void GetRawDescFormat(PointSetting data)
        {
            var propFields = new List<string>();

            CollectFoundAtts(propFields);

            // Inserted after collection so it always sits at the front. For example, attributes
            // [CODE, DESC] give ["DK:DescriptionKey", "CODE", "DESC"].
            propFields.Insert(0, "DK:DescriptionKey");

            string currentText = "";
            if (string.IsNullOrEmpty(data.RawDescriptionFormat))
            {
                //use previous query
                if (!string.IsNullOrEmpty(data.PrevValues.RawDescriptionFormat))
                {
                    currentText = data.PrevValues.RawDescriptionFormat;
                }
            }
            else
            {
                currentText = data.RawDescriptionFormat;
            }

            var window = new TemplateWindow(new NameTemplateModel(propFields, currentText));

            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseRawDescriptionFormat = true;
                    dataItem.RawDescriptionFormat = window.FormatToUse;
                }
            }
            else
            {
                data.UseRawDescriptionFormat = !string.IsNullOrEmpty(data.RawDescriptionFormat);
            }
        }

        /// <summary>
        /// Unchecking clears StyleName on every selected row, storing the clicked row's style as
        /// each row's previous value. Checking opens the point-style picker.
        /// </summary>
        private void checkBoxPointStyle_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseStyleName = checkBox.IsChecked.Value;
                    dataItem.PrevValues.StyleName = data.StyleName;
                    dataItem.StyleName = "";
                }
                return;
            }

            GetPointStyle(data);
        }

        /// <summary>
        /// Picks a point style from DwgSettings.PointStyles, seeded from StyleName or
        /// PrevValues.StyleName. The chosen item's ToString text is written to every selected row.
        /// </summary>
        private void GetPointStyle(PointSetting data)
        {
            string ptStyleName = "";
            if (string.IsNullOrEmpty(data.StyleName))
            {
                //use previous name
                if (!string.IsNullOrEmpty(data.PrevValues.StyleName))
                {
                    ptStyleName = data.PrevValues.StyleName;
                }
            }
            else
            {
                ptStyleName = data.StyleName;
            }

            object currentText = null;

            var list = (from l in DwgSettings.PointStyles
                        where l.StyleName == ptStyleName
                        select l).ToList();

            if (list.Count > 0)
            {
                currentText = list.First();
            }

            var window = new SelectItemWindow(new SelectItemModel(SelectItemType.PointStyle)
            {
                Title = Properties.Resources.SHP_Select_Point_Style,
                LabelContent = Properties.Resources.Point_Style1,
                Items = new List<object>(DwgSettings.PointStyles),
                SelectedValuePath = "StyleName",
                SelectedItem = currentText,
                ExistingNames = null,
            });
            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseStyleName = true;
                    dataItem.StyleName = window.ItemToUse.ToString();
                }
            }
            else
            {
                data.UseStyleName = !string.IsNullOrEmpty(data.StyleName);
            }
        }

        /// <summary>
        /// Unchecking clears LabelStyleName on every selected row and keeps each row's own value in
        /// PrevValues. Checking opens the label-style picker.
        /// </summary>
        private void checkBoxLabelStyle_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (!checkBox.IsChecked.Value)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseLabelStyleName = checkBox.IsChecked.Value;
                    dataItem.PrevValues.LabelStyleName = dataItem.LabelStyleName;
                    dataItem.LabelStyleName = "";
                }
                return;
            }

            GetLabelStyle(data);
        }

        /// <summary>
        /// Same picker flow as the point style, but over DwgSettings.PointLabelStyles and the row's
        /// LabelStyleName.
        /// </summary>
        private void GetLabelStyle(PointSetting data)
        {
            string ptStyle = "";
            if (string.IsNullOrEmpty(data.LabelStyleName))
            {
                //use previous name
                if (!string.IsNullOrEmpty(data.PrevValues.LabelStyleName))
                {
                    ptStyle = data.PrevValues.LabelStyleName;
                }
            }
            else
            {
                ptStyle = data.LabelStyleName;
            }

            object currentText = null;

            var list = (from l in DwgSettings.PointLabelStyles
                        where l.StyleName == ptStyle
                        select l).ToList();

            if (list.Count > 0)
            {
                currentText = list.First();
            }

            var window = new SelectItemWindow(new SelectItemModel(SelectItemType.PointLabelStyle)
            {
                Title = Properties.Resources.SHP_Select_Point_Label_Style,
                LabelContent = Properties.Resources.Point_Label_Style,
                Items = new List<object>(DwgSettings.PointLabelStyles),
                SelectedValuePath = "StyleName",
                SelectedItem = currentText,
                ExistingNames = null,
            });
            if (WindowUtility.ShowModalWindow(window))
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseLabelStyleName = true;
                    dataItem.LabelStyleName = window.ItemToUse.ToString();
                }
            }
            else
            {
                data.UseLabelStyleName = !string.IsNullOrEmpty(data.LabelStyleName);
            }
        }

        /// <summary>
        /// Unlike the other checkboxes, this writes UseQuery on the clicked row before branching.
        /// That makes GetQuery's Cancel branch the one that can turn it off again.
        /// </summary>
        private void checkBoxQuery_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsLoading)
            {
                return;
            }

            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;
            data.UseQuery = checkBox.IsChecked.Value;
            if (data.UseQuery)
            {
                GetQuery(data);
            }
            else
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.PrevValues.Query = dataItem.Query;
                    dataItem.Query = "";
                    dataItem.UseQuery = false;
                }
            }
        }

        /// <summary>
        /// Opens the query editor with the row's Query, or PrevValues.Query when Query is empty,
        /// together with the loaded SHP attributes, which may be null. On OK the query is written
        /// to every selected row and also stored as its previous value.
        /// </summary>
        private void GetQuery(PointSetting ptSetting)
        {
            var currentQueryText = ptSetting.Query;

            if (string.IsNullOrEmpty(ptSetting.Query) &&
               !string.IsNullOrEmpty(ptSetting.PrevValues.Query))
            {
                currentQueryText = ptSetting.PrevValues.Query;
            }

            var pointSettings = base.DataContext as PointSettings;
            var window = new QueryWindow(new QueryItemHolder(currentQueryText, pointSettings.ShpAtts));

            var result = WindowUtility.ShowModalWindow(window);
            if (result)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.UseQuery = true;
                    dataItem.Query = window.Query;
                    dataItem.PrevValues.Query = dataItem.Query;
                    dataItem.UseQuery = true;
                }
            }
            else
            {
                // Cancel with no query text, for example the first time the box is checked, resets
                // UseQuery to false on the clicked row.
                ptSetting.UseQuery = !string.IsNullOrEmpty(ptSetting.Query);
            }
        }

        /// <summary>
        /// Setting DialogResult reports acceptance to whoever showed the window modally; the edits
        /// themselves were already made on the bound PointSettings.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// The bound settings were edited in place, so Cancel only reports false; undoing the edits
        /// is left to the caller.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void buttonSelectSHPFile_Click(object sender, RoutedEventArgs e)
        {
            GetAttsFromFile();
        }

        /// <summary>
        /// Replaces ShpAtts with whatever GetFromFile returns, even when that is null. A null
        /// result clears the attribute names offered later, but keeps the old file name in the
        /// label.
        /// </summary>
        private void GetAttsFromFile()
        {
            var ptSettings = base.DataContext as PointSettings;
            ptSettings.ShpAtts = SHPAttributesFound.GetFromFile();

            if (ptSettings.ShpAtts != null)
            {
                lblSHPFileName.Content = ptSettings.ShpAtts.SHPFileName;
            }
        }

        /// <summary>
        /// First moment after loading when checkbox clicks are treated as user actions.
        /// </summary>
        private void PointSettingsWindow1_ContentRendered(object sender, EventArgs e)
        {
            IsLoading = false;
        }

        /// <summary>
        /// Clicking the displayed key-set text reopens the picker, but only while the set column is
        /// enabled. Here the selection is fixed before the flag is checked.
        /// </summary>
        private void txtBoxDescKeySetName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseDescKeySetName)
            {
                GetDescKeySetName(data);
            }
        }

        /// <summary>
        /// Reopens the key picker only while the key column is enabled. GetDescKeyName may first
        /// show the set picker if the set flag is off.
        /// </summary>
        private void txtBoxDescKeyName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseDescKeyName)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetDescKeyName(data);
            }
        }

        /// <summary>
        /// Reopens the name template editor when the column is enabled. The selection is adjusted
        /// before the flag is tested.
        /// </summary>
        private void txtBoxNameFormat_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseNameFormat)
            {
                GetNameFormat(data);
            }
        }

        /// <summary>
        /// The raw-description template opens only while UseRawDescriptionFormat is on; selection
        /// is fixed only in that case.
        /// </summary>
        private void txtBoxRawDescFormat_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseRawDescriptionFormat)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetRawDescFormat(data);
            }
        }

        /// <summary>
        /// Reopens the point-style picker for an enabled column, acting on the selection after
        /// FixRowSelection.
        /// </summary>
        private void txtBoxStyleName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseStyleName)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetPointStyle(data);
            }
        }

        /// <summary>
        /// Reopens the label-style picker for an enabled column.
        /// </summary>
        private void txtBoxLabelStyleName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseLabelStyleName)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetLabelStyle(data);
            }
        }

        private void txtBoxLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseLayerName)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                // After the picker closes, the clicked row's layer is copied to every selected
                // row only when it changed, so a cancelled picker leaves the rows as they were.
                string prevLayerName = data.LayerName;
                GetLayerName(data);
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    if (dataItem != null && data.LayerName != prevLayerName)
                    {
                        dataItem.LayerName = data.LayerName;
                    }
                }
            }
        }

        /// <summary>
        /// Reopens the query editor only while the row's query is enabled; its OK applies the query
        /// to every selected row.
        /// </summary>
        private void txtBoxQuery_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.UseQuery)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetQuery(data);
            }
        }

        /// <summary>
        /// Clicking the property-set text and clicking its button both open the property-set
        /// editor. Neither has an enabled flag to check.
        /// </summary>
        private void txtBoxPropSets_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);

            ProcessPropSets(data);
        }

        private void buttonPropSets_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            var btn = sender as Button;
            PointSetting data = btn.DataContext as PointSetting;

            int selectedRowIndex = -1;
            this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);

            ProcessPropSets(data);
        }

        /// <summary>
        /// Builds a tree model from the clicked row and the drawing's property-set info, then lets
        /// the user edit it. On OK the clicked row reads its PropSetInfo back from the model, and
        /// every selected row is then assigned that same PropSetInfo.
        /// </summary>
        private void ProcessPropSets(PointSetting ptSetting)
        {
            var propTreeViewModel = ptSetting.GetPropSetTreeViewModel(this.DwgSettings.PropSetDWGInfo);

            var window = new PropertySetSettingsWindow(propTreeViewModel);
            var res = WindowUtility.ShowModalWindow(window);
            if (res)
            {
                ptSetting.SetPropSetInfoFromTreeViewModel(propTreeViewModel);
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var data = item as PointSetting;
                    data.PropSetInfo = ptSetting.PropSetInfo;
                }
            }
        }
        /// <summary>
        /// Adds a blank PointSetting to the bound collection; unlike the Add Row button, it does
        /// not set _parent.
        /// </summary>
        private void Context_New(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = (this.dataGridPtSettings as FrameworkElement).DataContext as PointSettings;
            PointSetting ptSetting = new PointSetting();
            ptSettings.CogoPointSettings.Add(ptSetting);
        }

        /// <summary>
        /// Makes a CopyTo duplicate of each selected row, then appends all duplicates in selection
        /// order after the selection has been fully read.
        /// </summary>
        private void Context_Copy(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = (this.dataGridPtSettings as FrameworkElement).DataContext as PointSettings;
            List<PointSetting> newPts = new List<PointSetting>();
            foreach (var item in this.dataGridPtSettings.SelectedItems)
            {
                var itm = (PointSetting)item;
                PointSetting newPt = itm.CopyTo();
                newPts.Add(newPt);
            }
            foreach (var ptItem in newPts)
            {
                ptSettings.CogoPointSettings.Add(ptItem);
            }
        }

        private void Context_Delete(object sender, RoutedEventArgs e)
        {
            DeleteRows();
        }

        /// <summary>
        /// Snapshots the selection before removing anything. Removing a bound row also drops it
        /// from SelectedItems, which would change the collection while it is being enumerated.
        /// </summary>
        private void DeleteRows()
        {
            PointSettings ptSettings = (this.dataGridPtSettings as FrameworkElement).DataContext as PointSettings;
            List<PointSetting> ptToRemove = new List<PointSetting>();
            foreach (var item in this.dataGridPtSettings.SelectedItems)
            {
                ptToRemove.Add(item as PointSetting);
            }
            foreach (var item in ptToRemove)
            {
                ptSettings.CogoPointSettings.Remove(item);
            }
        }

        /// <summary>
        /// Double-clicking the point-groups text and the button both open the same editor, with no
        /// multi-select check.
        /// </summary>
        private void txtBoxPtGroups_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GetPointGroups();
        }

        private void buttonPtGroups_Click(object sender, RoutedEventArgs e)
        {
            GetPointGroups();
        }

        private void GetPointGroups()
        {
            var ptSettings = base.DataContext as PointSettings;
            // The point group editor receives the whole settings object, the found SHP attributes
            // and the drawing settings. On OK, NotifyPtGroupChange refreshes the read-only
            // point groups box, which is bound one way.
            var window = new PointGroupSettingsWindow(ptSettings, ptSettings.ShpAtts, DwgSettings);
            if (WindowUtility.ShowModalWindow(window))
            {
                ptSettings.NotifyPtGroupChange();
            }
        }

        /// <summary>
        /// CreateNewPtSettings may replace the object through ref, so the result is assigned back
        /// to DataContext to rebind the grid, and the title shows its path.
        /// </summary>
        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = base.DataContext as PointSettings;
            WindowUtility.CreateNewPtSettings(ref ptSettings);
            base.DataContext = ptSettings;
            this.Title = TitleStart + ptSettings.FileNameAndPath;
        }

        /// <summary>
        /// OpenPointSettingsFile may swap in settings read from a file, with DwgSettings passed
        /// along, and the window rebinds to what comes back.
        /// </summary>
        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = base.DataContext as PointSettings;
            PointSettings.OpenPointSettingsFile(ref ptSettings, DwgSettings);
            base.DataContext = ptSettings;
            this.Title = TitleStart + ptSettings.FileNameAndPath;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = base.DataContext as PointSettings;
            // ShouldSaveAs routes to the Save As path; otherwise the settings are written to their
            // existing file. Either way the title then shows FileNameAndPath.
            if (ptSettings.ShouldSaveAs)
            {
                PointSettings.SaveAsPtSettingsFile(ptSettings);
            }
            else
            {
                PointSettings.SavePtSettingsFile(ptSettings);
            }
            (base.DataContext as PointSettings).FileNameAndPath = ptSettings.FileNameAndPath;
            this.Title = TitleStart + ptSettings.FileNameAndPath;
        }

        private void buttonSaveAs_Click(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = base.DataContext as PointSettings;
            PointSettings.SaveAsPtSettingsFile(ptSettings);
            (base.DataContext as PointSettings).FileNameAndPath = ptSettings.FileNameAndPath;
            this.Title = TitleStart + ptSettings.FileNameAndPath;
        }

        /// <summary>
        /// Sets _parent to the owning PointSettings before adding, so the new row is linked to the
        /// collection that holds it.
        /// </summary>
        private void buttonAddRow_Click(object sender, RoutedEventArgs e)
        {
            PointSettings ptSettings = (this.dataGridPtSettings as FrameworkElement).DataContext as PointSettings;
            PointSetting ptSetting = new PointSetting();
            ptSetting._parent = ptSettings;
            ptSettings.CogoPointSettings.Add(ptSetting);
        }

        private void buttonDeleteRow_Click(object sender, RoutedEventArgs e)
        {
            DeleteRows();
        }

        /// <summary>
        /// Copies the clicked row's ShouldCreateAcadPoint value to each non-null selected row; it
        /// runs even while IsLoading is true.
        /// </summary>
        private void checkBoxShouldCreateAcadPoint_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            foreach (var item in this.dataGridPtSettings.SelectedItems)
            {
                var dataItem = item as PointSetting;
                if (dataItem != null)
                {
                    dataItem.ShouldCreateAcadPoint = data.ShouldCreateAcadPoint;
                }
            }
        }

        /// <summary>
        /// Spreads the clicked row's dynamic-block flag to the selection. When the flag is on, it
        /// opens the mapping editor for the clicked row.
        /// </summary>
        private void checkBoxShouldCreateDynamicBlock_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            foreach (var item in this.dataGridPtSettings.SelectedItems)
            {
                var dataItem = item as PointSetting;
                if (dataItem != null)
                {
                    dataItem.ShouldCreateDynamicBlock = data.ShouldCreateDynamicBlock;
                }
            }

            if (data.ShouldCreateDynamicBlock)
            {
                GetDynamicBlockMapping(data);
            }
        }

        private void txtBoxDynamicBlockMapping_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.ShouldCreateDynamicBlock)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetDynamicBlockMapping(data);
            }
        }

        /// <summary>
        /// On the first call the row gets a new DynamicBlockSettings built from the row and the
        /// drawing. Later calls merge each saved entry with current drawing data first. On OK every
        /// selected row gets the window's DataContext as its settings. Because the settings object
        /// always exists by this point, Cancel leaves the flag on.
        /// </summary>
        private void GetDynamicBlockMapping(PointSetting ptSetting)
        {
            if (ptSetting.DynBlockSettings == null)
            {
                ptSetting.DynBlockSettings = new DynamicBlockSettings(ptSetting, DwgSettings);
            }
            else
            {
                foreach (var item in ptSetting.DynBlockSettings.DynBlockSettings)
                {
                    item.CombineDrawingDataAndSavedData(DwgSettings);
                }
            }
            var dynBlockWindow = new DynamicBlockWindow(ptSetting.DynBlockSettings, DwgSettings);
            var res = WindowUtility.ShowModalWindow(dynBlockWindow);
            if (res)
            {
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var data = item as PointSetting;
                    data.ShouldCreateDynamicBlock = true;
                    // The window's DataContext is cast back to DynamicBlockSettings and assigned
                    // to each selected row.
                    data.DynBlockSettings = (DynamicBlockSettings)((FrameworkElement)dynBlockWindow).DataContext;
                }
            }
            else
            {
                ptSetting.ShouldCreateDynamicBlock = ptSetting.DynBlockSettings != null;
            }
        }

        /// <summary>
        /// Checking opens the attribute picker, and the selection is updated only on OK there.
        /// Unchecking clears the clicked row's attribute and copies the off flag and the empty
        /// attribute to every selected row.
        /// </summary>
        private void checkBoxIsZeroElev_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            PointSetting data = checkBox.DataContext as PointSetting;

            if (data.IsZeroElevation)
            {
                GetZeroElevation(data);
                return;
            }
            else
            {
                data.ZeroElevationAttribute = "";

                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.IsZeroElevation = data.IsZeroElevation;
                    dataItem.ZeroElevationAttribute = data.ZeroElevationAttribute;
                }
            }
        }

        private void txtBoxIsZeroElevation_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsUserMultiSelect())
            {
                return;
            }

            TextBlock txtBlock = sender as TextBlock;
            PointSetting data = txtBlock.DataContext as PointSetting;

            if (data.IsZeroElevation)
            {
                int selectedRowIndex = -1;
                this.dataGridPtSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selectedRowIndex);
                GetZeroElevation(data);
            }
        }

        /// <summary>
        /// Offers the SHP attribute names plus any attribute name already set on a selected row
        /// that is not in that list, skipping "" and "*". For example, attributes [ELEV] and rows
        /// holding "Z" and "*" give [ELEV, Z]. "*" is the value stored when all points should get
        /// zero elevation.
        /// </summary>
        private void GetZeroElevation(PointSetting data)
        {
            var propFields = new List<string>();

            CollectFoundAtts(propFields);
            foreach (var item in this.dataGridPtSettings.SelectedItems)
            {
                var dataItem = item as PointSetting;
                if (!propFields.Contains(dataItem.ZeroElevationAttribute) && !string.IsNullOrEmpty(dataItem.ZeroElevationAttribute) && dataItem.ZeroElevationAttribute != "*")
                    propFields.Add(dataItem.ZeroElevationAttribute);
            }
            var isZeroElevModel = new SelectZeroElevationModel(propFields, data.ZeroElevationAttribute);
            var window = new SelectIsZeroElevationWindow(isZeroElevModel);

            // On OK the clicked row's attribute becomes "*" or the chosen name, and its flag and
            // attribute are copied to every selected row. Cancel changes nothing.
            if (WindowUtility.ShowModalWindow(window))
            {
                if (isZeroElevModel.ShouldAssignZeroToAllPts)
                {
                    data.ZeroElevationAttribute = "*";
                }
                else
                {
                    data.ZeroElevationAttribute = isZeroElevModel.AttributeName;
                }
                foreach (var item in this.dataGridPtSettings.SelectedItems)
                {
                    var dataItem = item as PointSetting;
                    dataItem.IsZeroElevation = data.IsZeroElevation;
                    dataItem.ZeroElevationAttribute = data.ZeroElevationAttribute;
                }
            }
        }

        private void DataGridPtSettings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Opens the AutoCAD help topic for this dialog by its topic ID; null is passed as the help
        /// file argument.
        /// </summary>
        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_IMPORT_SHP_POINT_SETTINGS_DLG");
        }
    }
}
