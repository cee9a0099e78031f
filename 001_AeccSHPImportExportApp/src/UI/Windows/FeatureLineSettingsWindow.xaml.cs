/*
 * Edits a FeatureLineSettings collection in a WPF data grid in which each row is one
 * FeatureLineSetting. Cell edits, checkboxes and clickable text blocks open picker dialogs for
 * site, name template, style, layer, query and property sets, and each result is written to every
 * selected row. The pickers are filled from the DrawingSettings given to the constructor, while
 * attributes read from a chosen SHP file are cached and supply the name-template fields and the
 * query editor. Checkbox Click handlers do nothing while IsLoading is true, which lasts from
 * construction until the window first renders. Top buttons create, open and save the settings file
 * and refresh the title, and the bottom buttons and context menu add, copy and remove rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Autodesk.AutoCAD.ApplicationServices;

using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.UI.Windows
{
  /// <summary>
  /// Interaction logic for FeatureLineSettingsWindow.xaml
  /// </summary>
  public partial class FeatureLineSettingsWindow : Window
  {
    /// <summary>
    /// Fixed prefix for the window title; every title update appends the current FileNameAndPath to
    /// it.
    /// </summary>
    public string TitleStart = Properties.Resources.SHP_Feature_Line_Settings_File;
    // Constructors
    public FeatureLineSettingsWindow(FeatureLineSettings flSettings, DrawingSettings dwgSttngs)
    {
      InitializeComponent();
      // SourceInitialized is raised once the window's native handle exists, and its handler then
      // calls the HideMinMax extension on the window.
      SourceInitialized += Window_SourceInitialized;

      // Set before any binding runs; only Window_ContentRendered clears it, so the checkbox Click
      // handlers return early until then.
      IsLoading = true;
      
      // The rest of the window casts DataContext back to FeatureLineSettings, so it must always
      // hold that type.
      DataContext = flSettings;

      DwgSettings = dwgSttngs;
      Title = TitleStart + flSettings.FileNameAndPath;
    }

    // Properties
    private DrawingSettings DwgSettings { get; set; }

    /// <summary>
    /// True from construction until the first ContentRendered event; read only by the checkbox
    /// Click handlers.
    /// </summary>
    private bool IsLoading { get; set; }

    /// <summary>
    /// Null until an SHP file is chosen; it is read by CollectFoundAtts and passed to
    /// QueryItemHolder, so both must cope with null.
    /// </summary>
    private SHPAttributesFound shpAtts { get; set; }

    // Implementation
    #region UI
    private void Window_SourceInitialized(object sender, EventArgs e)
    {
      sender.HideMinMax();
    }

    /// <summary>
    /// Copies the edited text into the same property of every selected row, not just the edited
    /// one. The column is identified by its localized header text, so a header that does not match
    /// one of these resources is silently ignored.
    /// </summary>
    private void dg_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
      // Editors that are not TextBoxes, such as checkbox columns, end here without any change.
      var textBox = e.EditingElement as TextBox;
      if (textBox is null)
        return;

      if (e.Column.Header.ToString() == Properties.Resources.Feature_Line_Setting_Name)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
          item.Name = textBox.Text;
      }
      if (e.Column.Header.ToString() == Properties.Resources.SHP_File)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
          item.SHPFileNameFormat = textBox.Text;
      }
      if (e.Column.Header.ToString() == Properties.Resources.Priority)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          int priority;
          // Text that does not parse leaves each row's Priority unchanged: "12" sets 12 on every
          // selected row, while "abc" or "" sets nothing.
          if (int.TryParse(textBox.Text, out priority))
            item.Priority = priority;
        }
      }
    }

    #region Use
    /// <summary>
    /// Unchecking clears SiteName on every selected row and first saves it in PrevValues so that a
    /// later check can preselect it. Checking marks only the clicked row and opens the site picker,
    /// and the picker's result is then written to all selected rows.
    /// </summary>
    private void checkBoxSiteName_Click(object sender, RoutedEventArgs e)
    {
      if (IsLoading)
        return;

      // When the IsUserMultiSelect extension reports true, the click is ignored and no row
      // changes.
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      // Passes the element that was actually clicked to FixRowSelection, so SelectedItems reflects
      // the clicked row before the loops below read it.
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var checkBox = sender as CheckBox;
      var data = checkBox.DataContext as FeatureLineSetting;
      if (!checkBox.IsChecked.Value)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.UseSiteName = checkBox.IsChecked.Value;
          item.PrevValues.SiteName = item.SiteName;
          item.SiteName = "";
        }

        return;
      }

      data.UseSiteName = checkBox.IsChecked.Value;
      GetSiteName(data);
    }

    /// <summary>
    /// Clicking the displayed site name reopens the picker only while the row's UseSiteName is on;
    /// otherwise the click has no effect here.
    /// </summary>
    private void txtBoxSiteName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      if (data.UseSiteName)
        GetSiteName(data);
    }

    /// <summary>
    /// The picker is seeded with the current SiteName, falling back to PrevValues.SiteName and then
    /// to "". For example, SiteName "" with a previous value "Site A" preselects the first site
    /// named "Site A". If no site has that name, nothing is preselected.
    /// </summary>
    private void GetSiteName(FeatureLineSetting flSetting)
    {
      var siteName = "";
      if (string.IsNullOrEmpty(flSetting.SiteName))
      {
        if (!string.IsNullOrEmpty(flSetting.PrevValues.SiteName))
          siteName = flSetting.PrevValues.SiteName;
      }
      else
        siteName = flSetting.SiteName;

      object siteToUse = null;
      var sites = DwgSettings.Sites.Where(l => l.SiteName == siteName).ToList();
      if (sites.Count > 0)
        siteToUse = sites.First();

      var existingNames = DwgSettings.Sites.Select(s => s.SiteName).ToList();

      var m = new SelectItemModel(SelectItemType.Site)
      {
        ExistingNames = existingNames,
        Items = new List<object>(DwgSettings.Sites),
        LabelContent = Properties.Resources.Site1,
        SelectedItem = siteToUse,
        SelectedValuePath = "SiteName",
        Title = Properties.Resources.SHP_Select_Site
      };
      var win = new SelectItemWindow(m);

      // On OK, a new name entered in the dialog is first turned into a site through
      // DwgSettings.CreateNewSite. If that returns null, ItemToUse keeps whatever the dialog set.
      if (WindowUtility.ShowModalWindow(win))
      {
        if (win.IsNew)
        {
          var newSite = DwgSettings.CreateNewSite(win.NewName);

          if (newSite != null)
            win.ItemToUse = newSite;
        }

        foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
        {
          data.UseSiteName = true;
          // The stored name is whatever ItemToUse.ToString() returns for the chosen or created
          // item.
          data.SiteName = win.ItemToUse.ToString();
        }
      }
      else
        flSetting.UseSiteName = !string.IsNullOrEmpty(flSetting.SiteName);
    }

    /// <summary>
    /// Follows the same pattern as the site checkbox: unchecking clears NameFormat on every
    /// selected row and saves it in PrevValues, while checking opens the template editor for the
    /// clicked row.
    /// </summary>
    private void checkBoxNameFormat_Click(object sender, RoutedEventArgs e)
    {
      if (IsLoading)
        return;

      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var checkBox = sender as CheckBox;
      var data = checkBox.DataContext as FeatureLineSetting;
      if (!checkBox.IsChecked.Value)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.UseNameFormat = false;
          item.PrevValues.NameFormat = item.NameFormat;
          item.NameFormat = "";
        }
        return;
      }

      data.UseNameFormat = checkBox.IsChecked.Value;
      GetNameFormat(data);
    }

    /// <summary>
    /// Reopens the template editor only while UseNameFormat is set on the row.
    /// </summary>
    private void txtBoxNameFormat_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      if (data.UseNameFormat)
        GetNameFormat(data);
    }

    /// <summary>
    /// The template editor offers two fixed fields followed by the cached SHP attribute names. For
    /// example, attributes ELEV and TYPE give "Next Counter", "Style Name", "ELEV", "TYPE". Without
    /// an SHP file, only the two fixed fields are offered.
    /// </summary>
    private void GetNameFormat(FeatureLineSetting flSetting)
    {
      var propFields = new List<string>();
      propFields.Add("Next Counter");
      propFields.Add("Style Name");
      CollectFoundAtts(propFields);

      // The editor starts from NameFormat, or from PrevValues.NameFormat when NameFormat is empty.
      var nameFormat = "";
      if (string.IsNullOrEmpty(flSetting.NameFormat))
      {
        if (!string.IsNullOrEmpty(flSetting.PrevValues.NameFormat))
          nameFormat = flSetting.PrevValues.NameFormat;
      }
      else
        nameFormat = flSetting.NameFormat;
      var ntm = new NameTemplateModel(propFields, nameFormat);
      var win = new TemplateWindow(ntm);

      // On cancel, the flag follows whether a format is still present, so checking the box and
      // then cancelling unchecks it again.
      if (WindowUtility.ShowModalWindow(win))
      {
        foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
        {
          data.UseNameFormat = true;
          data.NameFormat = win.FormatToUse;
        }
      }
      else
        flSetting.UseNameFormat = !string.IsNullOrEmpty(flSetting.NameFormat);
    }

    /// <summary>
    /// Appends the attribute names in their cached order and does not remove duplicates; it does
    /// nothing when no SHP file has been read.
    /// </summary>
    private void CollectFoundAtts(List<string> propFields)
    {
      if(!(shpAtts is null))
      {
        foreach (SHPAttribute att in shpAtts.SHPAttributes)
        {
          propFields.Add(att.AttributeName);
        }
      }
    }

    /// <summary>
    /// Follows the same check/uncheck pattern as the site checkbox, applied to StyleName.
    /// </summary>
    private void checkBoxFLStyle_Click(object sender, RoutedEventArgs e)
    {
      if (IsLoading)
        return;

      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var checkBox = sender as CheckBox;
      var data = checkBox.DataContext as FeatureLineSetting;
      if (!checkBox.IsChecked.Value)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.UseStyleName = checkBox.IsChecked.Value;
          item.PrevValues.StyleName = item.StyleName;
          item.StyleName = "";
        }
        return;
      }

      data.UseStyleName = checkBox.IsChecked.Value;
      GetStyleName(data);
    }

    private void txtBoxStyleName_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      if (data.UseStyleName)
        GetStyleName(data);
    }

    /// <summary>
    /// Unlike the site and layer pickers, this picker receives no ExistingNames and has no IsNew
    /// branch, so it can only pick from the drawing's existing feature line styles.
    /// </summary>
    private void GetStyleName(FeatureLineSetting flSetting)
    {
      var flStyleName = "";
      if (string.IsNullOrEmpty(flSetting.StyleName))
      {
        if (!string.IsNullOrEmpty(flSetting.PrevValues.StyleName))
          flStyleName = flSetting.PrevValues.StyleName;
      }
      else
        flStyleName = flSetting.StyleName;

      // The preselection is the first style whose StyleName equals the current or previous value;
      // otherwise it is null.
      object lyrToUse = null;
      var lyrs = DwgSettings.FeatureLineStyles.Where(l => l.StyleName == flStyleName).ToList();
      if (lyrs.Count > 0)
        lyrToUse = lyrs.First();

      var m = new SelectItemModel(SelectItemType.FeatureLineStyle)
      {
        ExistingNames = null,
        Items = new List<object>(DwgSettings.FeatureLineStyles),
        LabelContent = Properties.Resources.Feature_line_style1,
        SelectedItem = lyrToUse,
        SelectedValuePath = "StyleName",
        Title = Properties.Resources.SHP_Select_Feature_Line_Style
      };
      var win = new SelectItemWindow(m);

      // On OK, every selected row gets the chosen style's ToString() text and has UseStyleName
      // set.
      if (WindowUtility.ShowModalWindow(win))
      { 
        foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
        {
          data.UseStyleName = true;
          data.StyleName = win.ItemToUse.ToString();
        }
      }
      else
        flSetting.UseStyleName = !string.IsNullOrEmpty(flSetting.StyleName);
    }

    /// <summary>
    /// Follows the same check/uncheck pattern as the site checkbox, applied to LayerName.
    /// </summary>
    private void checkBoxLayer_Click(object sender, RoutedEventArgs e)
    {
      if (IsLoading)
        return;

      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var checkBox = sender as CheckBox;
      var data = checkBox.DataContext as FeatureLineSetting;
      if (!checkBox.IsChecked.Value)
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.UseLayerName = checkBox.IsChecked.Value;
          item.PrevValues.LayerName = item.LayerName;
          item.LayerName = "";
        }
        return;
      }

      data.UseLayerName = checkBox.IsChecked.Value;
      GetLayerName(data);
    }

    private void txtBoxLayer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      if (data.UseLayerName)
        GetLayerName(data);
    }

    /// <summary>
    /// The seed value falls back from LayerName to PrevValues.LayerName and then to "". The
    /// existing layer names are passed so the dialog can check a new name against them.
    /// </summary>
    private void GetLayerName(FeatureLineSetting data)
    {
      var lyrName = "";
      if (string.IsNullOrEmpty(data.LayerName))
      {
        if (!string.IsNullOrEmpty(data.PrevValues.LayerName))
          lyrName = data.PrevValues.LayerName;
      }
      else
        lyrName = data.LayerName;

      object lyrToUse = null;
      var lyrs = DwgSettings.Layers.Where(l => l.LayerName == lyrName).ToList();
      if (lyrs.Count > 0)
        lyrToUse = lyrs.First();

      var lyrNames = DwgSettings.Layers.Select(l => l.LayerName).ToList();

      var m = new SelectItemModel(SelectItemType.Layer)
      {
        ExistingNames = lyrNames,
        Items = new List<object>(DwgSettings.Layers),
        LabelContent = Properties.Resources.Layer_Name,
        SelectedItem = lyrToUse,
        SelectedValuePath = "StyleName",
        Title = Properties.Resources.SHP_Select_Layer
      };
      var win = new SelectItemWindow(m);

      if (WindowUtility.ShowModalWindow(win))
      {
        // For a new name, the result of DwgSettings.CreateLayer replaces ItemToUse without a null
        // check, unlike the site path.
        if (win.IsNew)
        {
          win.ItemToUse = DwgSettings.CreateLayer(win.NewName);
        }

        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.LayerName = win.ItemToUse.ToString();
          item.UseLayerName = true;
        }
      }
      else
        data.UseLayerName = !string.IsNullOrEmpty(data.LayerName);
    }

    /// <summary>
    /// Here the clicked row's UseQuery is set before branching. Unchecking then clears Query on
    /// every selected row after saving it in PrevValues, and checking opens the query editor.
    /// </summary>
    private void checkBoxQuery_Click(object sender, RoutedEventArgs e)
    {
      if (IsLoading)
        return;

      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var checkBox = sender as CheckBox;
      var data = checkBox.DataContext as FeatureLineSetting;
      data.UseQuery = checkBox.IsChecked.Value;
      if (data.UseQuery)
        GetQuery(data);
      else
      {
        foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        {
          item.PrevValues.Query = item.Query;
          item.Query = "";
          item.UseQuery = false;
        }
        return;
      }
    }

    /// <summary>
    /// Reopens the query editor only while UseQuery is set on the row.
    /// </summary>
    private void txtBoxQuery_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      if (data.UseQuery)
        GetQuery(data);
    }

    /// <summary>
    /// The editor starts from Query, or from PrevValues.Query when Query is empty. The cached SHP
    /// attributes go to QueryItemHolder and may be null.
    /// </summary>
    private void GetQuery(FeatureLineSetting flSetting)
    {
      var query = flSetting.Query;
      if (string.IsNullOrEmpty(flSetting.Query))
      {
        if (!string.IsNullOrEmpty(flSetting.PrevValues.Query))
          query = flSetting.PrevValues.Query;
      }

      var q = new QueryItemHolder(query, shpAtts);
      var win = new QueryWindow(q);

      // On OK, every selected row receives the editor's query text. On cancel, UseQuery follows
      // whether the clicked row still has a query.
      if (WindowUtility.ShowModalWindow(win))
      {
        foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
        {
          data.Query = win.Query;
          data.PrevValues.Query = flSetting.Query;
          data.UseQuery = true;
        }
      }
      else
        flSetting.UseQuery = !string.IsNullOrEmpty(flSetting.Query);
    }

    /// <summary>
    /// Property sets have no Use flag, so clicking the text always opens the editor.
    /// </summary>
    private void txtBoxPropSets_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as TextBlock).DataContext as FeatureLineSetting;
      GetPropSetes(data);
    }

    /// <summary>
    /// The row button does the same as clicking the text block: it fixes the selection and then
    /// opens the property set editor.
    /// </summary>
    private void buttonPropSets_Click(object sender, RoutedEventArgs e)
    {
      if (this.IsUserMultiSelect())
        return;
      // this rets the row to be selected if a row is selected by clicking on a button within the row
      int selIndex = -1;
      dataGridFlSettings.FixRowSelection(e.OriginalSource as DependencyObject, out selIndex);

      var data = (sender as Button).DataContext as FeatureLineSetting;

      GetPropSetes(data);
    }

    /// <summary>
    /// Builds a tree view model from the clicked row and the drawing's property set information. On
    /// OK, the edited tree is written back to that row, and every selected row is then given the
    /// clicked row's PropSetInfo. Cancel leaves every row unchanged.
    /// </summary>
    private void GetPropSetes(FeatureLineSetting flSetting)
    {
      var treeVM = flSetting.GetPropSetTreeViewModel(DwgSettings.PropSetDWGInfo);
      var pssWin = new PropertySetSettingsWindow(treeVM);

      if (WindowUtility.ShowModalWindow(pssWin))
      {
        flSetting.SetPropSetInfoFromTreeViewModel(treeVM);
        foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
        {
          data.PropSetInfo = flSetting.PropSetInfo;
        }
      }
    }
    #endregion Use

    #region Main Windows Buttons

    /// <summary>
    /// Sets DialogResult true, which becomes the result the caller sees from showing this dialog.
    /// </summary>
    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
      Close();
    }

    /// <summary>
    /// Sets DialogResult false, so the caller sees this dialog as cancelled.
    /// </summary>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
      Close();
    }

    private void buttonSelectSHPFile_Click(object sender, RoutedEventArgs e)
    {
      GetAttsFromFile();
    }

    /// <summary>
    /// The result of GetFromFile always replaces the cached attributes, even when it is null. The
    /// label changes only for a non-null result, so after a null result it can still show the
    /// previous file name.
    /// </summary>
    private void GetAttsFromFile()
    {
      shpAtts = SHPAttributesFound.GetFromFile();

      if (!(shpAtts is null))
        lblSHPFileName.Content = shpAtts.SHPFileName;
    }

    #region Context Menus

    /// <summary>
    /// Appends a default FeatureLineSetting at the end of the grid's collection.
    /// </summary>
    private void Context_New(object sender, RoutedEventArgs e)
    {
      var flSettings = dataGridFlSettings.DataContext as FeatureLineSettings;
      var flSetting = new FeatureLineSetting();

      flSettings.FeatLineSettings.Add(flSetting);
    }

    /// <summary>
    /// Copies each selected row with CopyTo. After the loop, index holds the collection position of
    /// the last row visited in SelectedItems.
    /// </summary>
    private void Context_Copy(object sender, RoutedEventArgs e)
    {
      var flSettings = dataGridFlSettings.DataContext as FeatureLineSettings;
      var newFlSettings = new List<FeatureLineSetting>();
      int index = 0;
      foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
      {
        var newFlSetting = data.CopyTo();

        newFlSettings.Add(newFlSetting);
        index = flSettings.FeatLineSettings.IndexOf(data);
      }
      // Each copy is appended and then moved to index + 1 when that position is below Count - 1.
      // For example, copying row 1 of 5 gives Count 6 with the copy at 5; since 2 < 5, it moves to
      // 2. Copying the last of 3 rows (index 2) gives Count 4; since 3 < 3 is false, the copy
      // stays at the end. Because every copy is moved to the same slot, later copies end up ahead
      // of earlier ones.
      foreach (FeatureLineSetting item in newFlSettings)
      {
        flSettings.FeatLineSettings.Add(item);
        int minus1InsertPosition = flSettings.FeatLineSettings.IndexOf(item);
        if (index != -1 && index + 1 < flSettings.FeatLineSettings.Count - 1)
          flSettings.FeatLineSettings.Move(minus1InsertPosition, index + 1);
      }
    }

    /// <summary>
    /// Selected rows are gathered into a list first, because removing them directly would change
    /// SelectedItems while it is being looped over.
    /// </summary>
    private void Context_Delete(object sender, RoutedEventArgs e)
    {
      var flSettings = dataGridFlSettings.DataContext as FeatureLineSettings;
      var items = new List<FeatureLineSetting>();
      foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
      {
        items.Add(data);
      }
      foreach (FeatureLineSetting item in items)
        flSettings.FeatLineSettings.Remove(item);
    }

    #endregion Context Menus

    #region Window Event Handlers
    /// <summary>
    /// Clears IsLoading on each ContentRendered event, after which the checkbox Click handlers
    /// respond.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
      IsLoading = false;
    }
    #endregion Window Event Handlers
    #endregion Main Windows Buttons

    #region Top Buttons

    /// <summary>
    /// CreateNewFlSettings may replace the object through ref. DataContext is then reassigned so
    /// the grid binds to the result, and the title is updated. The cached SHP attributes are kept.
    /// </summary>
    private void buttonNew_Click(object sender, RoutedEventArgs e)
    {
      var flSettings = DataContext as FeatureLineSettings;
      WindowUtility.CreateNewFlSettings(ref flSettings);
      DataContext = flSettings;
      Title = TitleStart + flSettings.FileNameAndPath;
    }

    /// <summary>
    /// The open routine receives the drawing settings and may swap the settings object through ref,
    /// so DataContext and the title are refreshed afterwards.
    /// </summary>
    private void buttonOpen_Click(object sender, RoutedEventArgs e)
    {
      FeatureLineSettings flSettings = DataContext as FeatureLineSettings;
      FeatureLineSettings.OpenFeatureLineSettingsFile(ref flSettings, DwgSettings);
      DataContext = flSettings;
      Title = TitleStart + flSettings.FileNameAndPath;
    }

    /// <summary>
    /// Settings flagged with ShouldSaveAs go through the Save As path, which can change
    /// FileNameAndPath; the title is rebuilt from that path afterwards.
    /// </summary>
    private void buttonSave_Click(object sender, RoutedEventArgs e)
    {
      FeatureLineSettings flSettings = DataContext as FeatureLineSettings;
      if (flSettings.ShouldSaveAs)
        FeatureLineSettings.SaveAsFlSettingsFile(flSettings);
      else
        FeatureLineSettings.SaveFlSettingsFile(flSettings);

      (DataContext as FeatureLineSettings).FileNameAndPath = flSettings.FileNameAndPath;
      Title = TitleStart + flSettings.FileNameAndPath;
    }

    /// <summary>
    /// Always asks for a location through SaveAsFlSettingsFile, then shows the resulting path in
    /// the title.
    /// </summary>
    private void buttonSaveAs_Click(object sender, RoutedEventArgs e)
    {
      FeatureLineSettings flSettings = DataContext as FeatureLineSettings;
      FeatureLineSettings.SaveAsFlSettingsFile(flSettings);
      (DataContext as FeatureLineSettings).FileNameAndPath = flSettings.FileNameAndPath;
      Title = TitleStart + flSettings.FileNameAndPath;
    }

    #endregion Top Buttonss

    #region Bottom Buttons


    /// <summary>
    /// Context buttons.
    /// </summary>

    private void buttonAddRow_Click(object sender, RoutedEventArgs e)
    {
      // Does the same as Context_New: it appends a default row at the end.
      var flSettings = dataGridFlSettings.DataContext as FeatureLineSettings;
      var flSetting = new FeatureLineSetting();
      flSettings.FeatLineSettings.Add(flSetting);
    }

    /// <summary>
    /// The selection is gathered into a list before any removal, as in Context_Delete, so the loop
    /// never walks a collection that is shrinking.
    /// </summary>
    private void buttonRemoveRow_Click(object sender, RoutedEventArgs e)
    {
      var flSettings = dataGridFlSettings.DataContext as FeatureLineSettings;
      var shownInDataGrid = new List<FeatureLineSetting>();
      foreach (FeatureLineSetting data in dataGridFlSettings.SelectedItems)
      {
        shownInDataGrid.Add(data);
      }
      foreach (FeatureLineSetting item in shownInDataGrid)
        flSettings.FeatLineSettings.Remove(item);
    }

    /// <summary>
    /// Sets IsPolyline on every selected row to the box's state. Unlike the other checkbox
    /// handlers, it has no IsLoading or multi-select check.
    /// </summary>
    private void checkBoxIsPolyline_Click(object sender, RoutedEventArgs e)
    {
      var checkBox = sender as CheckBox;
      foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        item.IsPolyline = checkBox.IsChecked.Value;
    }

    /// <summary>
    /// Sets Is3dPolyline on every selected row to the box's state, again without the IsLoading or
    /// multi-select check.
    /// </summary>
    private void checkBoxIs3dPolyline_Click(object sender, RoutedEventArgs e)
    {
      var checkBox = sender as CheckBox;
      foreach (FeatureLineSetting item in dataGridFlSettings.SelectedItems)
        item.Is3dPolyline = checkBox.IsChecked.Value;
    }

    private void buttonHelp_Click(object sender, RoutedEventArgs e)
    {
      // Opens AutoCAD help at the given topic identifier; the file argument is null.
      Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_IMPORT_SHP_FEATURE_LINE_SETTINGS_DLG");
    }

    #endregion Bottom Buttons
    #endregion UI

  }
}
