using System.Windows;
using System.Windows.Controls;
using AeccSHPImportExportApp.Palette;

namespace AeccSHPImportExportApp.UI.Palettes
{
  /// <summary>
  /// Interaction logic for MoveToImportEventWindow.xaml
  /// </summary>
  public partial class MoveToImportEventWindow : Window
  {
    /// <summary>
    /// The model becomes the DataContext that the window's bindings resolve against.
    /// </summary>
    public MoveToImportEventWindow(MoveToImportEventModel moveImportEventModel)
    {
      this.InitializeComponent();
      this.DataContext = moveImportEventModel;
    }

    /// <summary>
    /// Expand the specified tree item to include all sub-items
    /// </summary>
    /// <param name="items"></param>
    /// <param name="expand"></param>
    private void ExpandAll(ItemsControl items, bool expand)
    {
      foreach (object obj in items.Items)
      {
        // ContainerFromItem gives null for items whose container is not generated yet, so such
        // items and their subtrees are skipped.
        ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
        if (childControl != null)
          ExpandAll(childControl, expand);
        TreeViewItem item = childControl as TreeViewItem;
        if (item != null)
          item.IsExpanded = true;
      }
    }

    /// <summary>
    /// OK button pressed.  Set the dialog result to true and close the window
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = true;
      this.Close();
    }

    /// <summary>
    /// Cancel button pressed.  Set the dialog result to false and close the window
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      this.DialogResult = false;
      this.Close();
    }

    /// <summary>
    /// The event chosen in the tree is the one the objects move to.
    /// </summary>
    private void ImportEventsTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      ((MoveToImportEventModel)this.DataContext).CurrentImportEventTo = e.NewValue as SHPImportEvent;
    }

    private void buttonHelp_Click(object sender, RoutedEventArgs e)
    {
      Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_SHP_MOVE_TO_DLG");
    }

    /// <summary>
    /// Runs on Loaded because item containers exist only after the tree has generated them; before
    /// that ContainerFromItem returns null and nothing would expand.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      foreach (object obj in this.ImportEventsTree.Items)
      {
        TreeViewItem treeViewItem = this.ImportEventsTree.ItemContainerGenerator.ContainerFromItem(obj) as TreeViewItem;

        if (treeViewItem != null)
        {
          //recursive call to expand each sub tree
          this.ExpandAll(treeViewItem, true);
          treeViewItem.IsExpanded = true;
        }
      }
    }
  }
}
