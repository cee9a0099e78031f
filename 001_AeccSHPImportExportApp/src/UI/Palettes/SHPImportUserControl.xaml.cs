/*
 * Code-behind for a palette that shows a drawing's imported SHP data as a tree with data grids
 * beside it, all bound to the SHPDwgInfo instance obtained for the file name. When the tree
 * selection changes, the handler checks the type of the new selection and sets five
 * grid-visibility flags on that shared object. It then assigns the items the shown grids should
 * list, calls NotifyDataGrids, and clears IsSelected on the previously selected object.
 * TreeViewLineConverter lets the tree template tell whether an item is the last among its
 * siblings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AeccSHPImportExportApp.Palette;
using System.Linq;
using AeccSHPImportExportApp.Query;

namespace AeccSHPImportExportApp.UI.Palettes
{
  public class TreeViewLineConverter : IValueConverter
  {
    #region IValueConverter Members
    public object Convert(object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      // Finds the item's parent control and compares the item's index with the last index, e.g.
      // the third of three children gives 2 == 3 - 1, so the result is true.
      TreeViewItem item = (TreeViewItem)value;
      if (item == null)
        return 5;
      ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
      if (itemsControl == null)
        return 5;

      return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
    }

    /// <summary>
    /// Returns false whatever the input, so the converter is only meaningful for one-way bindings.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter,
      System.Globalization.CultureInfo culture)
    {
      return false;
    }
    #endregion
  }

  /// <summary>
  /// Interaction logic for SHPImportUserControl.xaml
  /// </summary>
  public partial class SHPImportUserControl : System.Windows.Controls.UserControl
  {

    public SHPImportUserControl(string fileName)
    {
      InitializeComponent();

      // The instance is obtained through SHPDwgInfo.GetInstance for this file name, and the whole
      // palette binds to it.
      SHPDwgInfo shpDwgInfo = SHPDwgInfo.GetInstance(fileName);

      DataContext = shpDwgInfo;
    }

    private void shpTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      // Occurs when the currently selected item in the tree view changes.
      SHPDwgInfo shpDwgInfo = this.DataContext as SHPDwgInfo;
      
      // Only the tree item named treeViewItemDwgName hides every grid; any other plain
      // TreeViewItem keeps the current flags but still refreshes the grids.
      if (e.NewValue is TreeViewItem)
      {
        if ((e.NewValue as TreeViewItem).Name == "treeViewItemDwgName")
        {
          shpDwgInfo.SetVisibilityOfDataGrids(false, false, false, false, false);
        }
        
        shpDwgInfo.NotifyDataGrids();
        // Unselect old value
        ProcessOldItemSelection(e.OldValue);
      }
      else if (e.NewValue is SHPImportEvents)
        {
          shpDwgInfo.SetVisibilityOfDataGrids(false, true, false, false, false);
          shpDwgInfo.NotifyDataGrids();
          ProcessOldItemSelection(e.OldValue);
        }
      else if (e.NewValue is SHPImportEvent)
      {
        // The fifth flag goes with the SHP file grid, which is filled with the event's files.
        SHPImportEvent item = e.NewValue as SHPImportEvent;

        shpDwgInfo.DataGridShpFileItems = item.SSHPFiles;
        shpDwgInfo.SetVisibilityOfDataGrids(false, false, false, false, true);
        shpDwgInfo.NotifyDataGrids();
        item.IsSelected = true;
        // Unselect old value
        ProcessOldItemSelection(e.OldValue);
      }
      else if (e.NewValue is SHPFile)
        {
          // The third and fourth flags match the feature-line and point grids, and each is shown
          // only when the file has items of that kind, e.g. a file with points but no feature
          // lines shows just the point grid.
          SHPFile item = e.NewValue as SHPFile;

          shpDwgInfo.SetVisibilityOfDataGrids(
            false, false, 
            item.SHPFeatureLines.SHPFeatureLinesCollection.Count() > 0,
            item.SHPPoints.Points.Count() > 0,false);
          
          shpDwgInfo.DataGridPointItems = item.SHPPoints.Points;
          shpDwgInfo.DataGridFeatureLineItems = item.SHPFeatureLines.SHPFeatureLinesCollection;

          shpDwgInfo.NotifyDataGrids();
          item.IsSelected = true;
          // Unselect old value
          ProcessOldItemSelection(e.OldValue);
        }
        else if (e.NewValue is SHPFeatureLines)
        {
          SHPFeatureLines item = e.NewValue as SHPFeatureLines;

          // A collection whose first entry is null is skipped entirely: the grids, their items and
          // the old selection are left as they were.
          if (item.SHPFeatureLinesCollection.Count > 0 && item.SHPFeatureLinesCollection[0] == null)
          {
            return;
          }

          shpDwgInfo.SetVisibilityOfDataGrids(false, false, true, false, false);
          shpDwgInfo.DataGridFeatureLineItems = item.SHPFeatureLinesCollection;
          shpDwgInfo.NotifyDataGrids();
          // Unselect old value
          ProcessOldItemSelection(e.OldValue);
        }
        else if (e.NewValue is SHPPoints)
        {
          SHPPoints item = e.NewValue as SHPPoints;

          shpDwgInfo.SetVisibilityOfDataGrids(false, false, false, true, false);
          shpDwgInfo.DataGridPointItems = item.Points;
          shpDwgInfo.NotifyDataGrids();
          // Unselect old value
          ProcessOldItemSelection(e.OldValue);
      }
        else if (e.NewValue is QueryDwgInfos)
        {
          // The first flag goes with the query list; a single QueryDwgInfo hides every grid
          // instead.
          shpDwgInfo.SetVisibilityOfDataGrids(true, false, false, false, false);
          shpDwgInfo.NotifyDataGrids();
          // Unselect old value
          ProcessOldItemSelection(e.OldValue);
    }
        else if (e.NewValue is QueryDwgInfo)
        {
          shpDwgInfo.SetVisibilityOfDataGrids(false, false, false, false, false);
          shpDwgInfo.NotifyDataGrids();
          // Unselect old value
          ProcessOldItemSelection(e.OldValue);
        }
    }

    /// <summary>
    /// Clears IsSelected on the model behind the previous selection so only the new item stays
    /// marked; null or any type not listed here is ignored, since each is-test fails.
    /// </summary>
    private void ProcessOldItemSelection(object oldObject)
    {
      if (oldObject is TreeViewItem)
      {
        (oldObject as TreeViewItem).IsSelected = false;
      }
      else if (oldObject is SHPImportEvents)
      {
        (oldObject as SHPImportEvents).IsSelected = false;
      }
      else if (oldObject is SHPImportEvent)
      {
        (oldObject as SHPImportEvent).IsSelected = false;
      }
      else if (oldObject is SHPFile)
      {
        (oldObject as SHPFile).IsSelected = false;
      }
      else if (oldObject is SHPFeatureLines)
      {
        (oldObject as SHPFeatureLines).IsSelected = false;
      }
      else if (oldObject is SHPPoints)
      {
        (oldObject as SHPPoints).IsSelected = false;
      }
      else if (oldObject is QueryDwgInfos)
      {
        (oldObject as QueryDwgInfos).IsSelected = false;
      }
      else if (oldObject is QueryDwgInfo)
      {
        (oldObject as QueryDwgInfo).IsSelected = false;
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Opens the product help at the data manager palette topic.
      Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_SHP_DATA_MANAGER_PALETTE");
    }
  }
}
