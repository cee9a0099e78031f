/*
 * Helpers for a WPF DataGrid that convert between items, row indexes and the generated visual
 * elements. GetDataGridCellHelper and FindVisualChildHelper find a cell and a typed descendant of
 * it, and GetDependencyObject combines them to reach a CheckBox inside a cell. GetCurrentUIRow
 * walks up from a clicked element to its row index. FixRowSelection uses that index with
 * GetSelectedRows to decide whether to replace the selection. MakeRowCurrent then uses GetCell to
 * focus the row's first cell and select the row. Every lookup depends on containers already being
 * generated, so a virtualized row or cell can give null.
 */
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace AeccSHPImportExportApp.Extensions
{

    public static class DataGridExtensions
    {
        /// <summary>
        /// The parent of a cell's content element is the DataGridCell. GetCellContent returns null
        /// while the row has no generated container, and the method then returns null instead of a
        /// cell.
        /// </summary>
        public static DataGridCell GetDataGridCellHelper(this DataGrid dtaGrid, DataGridCellInfo cellInfo)
        {
            FrameworkElement cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (cellContent != null)
                return (DataGridCell)cellContent.Parent;

            return null;
        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it. A match deep inside
        /// an earlier child therefore wins over a later sibling. Returns null when no descendant
        /// has the requested type.
        /// </summary>
        public static TChild FindVisualChildHelper<TChild>(this DataGrid dtaGrid, DependencyObject obj) where TChild : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is TChild)
                    return (TChild)child;

                TChild childOfChild = FindVisualChildHelper<TChild>(dtaGrid, child);

                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }



        /// <summary>
        /// Returns the Dependency object given a column index and a row
        /// </summary>
        /// <param name="dtaGrid">Data Grid</param>
        /// <param name="colIndx">Column index</param>
        /// <param name="row">Data Grid row</param>
        /// <returns>the dependancy object</returns>
        public static DependencyObject GetDependencyObject(this DataGrid dtaGrid, int colIndx, object row)
        {
            // The row must be an item of this grid. Otherwise IndexOf gives -1 and indexing Items
            // with it throws.
            int index = dtaGrid.Items.IndexOf(row);
            DataGridCellInfo cellInfo;

            cellInfo = new DataGridCellInfo(dtaGrid.Items[index], dtaGrid.Columns[colIndx]);

            DataGridCell cell = dtaGrid.GetDataGridCellHelper(cellInfo);
            if (cell == null)
                return null;

            // Only the first CheckBox found in the cell is returned, or null if the cell has none.
            return dtaGrid.FindVisualChildHelper<CheckBox>(cell);
        }

        /// <summary>
        /// The indexes follow the order of SelectedItems and are not sorted.
        /// </summary>
        public static List<int> GetSelectedRows(this DataGrid dtaGrid)
        {
            var indexes = new List<int>();
            foreach (var item in dtaGrid.SelectedItems)
                indexes.Add(dtaGrid.Items.IndexOf(item));
            return indexes;
        }

        /// <summary>
        /// Climbs the visual tree from the hit element until it finds a cell or a column header. A
        /// header, or no such ancestor, gives -1.
        /// </summary>
        public static int GetCurrentUIRow(this DataGrid dtaGrid, DependencyObject dep)
        {
            while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
            {
                return -1;
            }

            if (dep is DataGridCell)
            {
                // Walk the visual tree up to find the DataGridRow.
                while (dep != null && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                DataGridRow row = dep as DataGridRow;
                // IndexFromContainer returns -1 when no DataGridRow ancestor was found and row is
                // null.
                return dtaGrid.ItemContainerGenerator.IndexFromContainer(row);
            }
            return -1;
        }

        /// <summary>
        /// The out value is the clicked row's index only when the selection was replaced; otherwise
        /// it is -1. Example: with rows 2 and 5 selected, a click on row 5 leaves both selected and
        /// sets currentRow to -1. A click on row 3 clears the selection, makes row 3 current and
        /// sets currentRow to 3.
        /// </summary>
        public static void FixRowSelection(this DataGrid dtaGrid, DependencyObject dep, out int currentRow)
        {
            currentRow = dtaGrid.GetCurrentUIRow(dep);
            // A -1 from GetCurrentUIRow is never among the selected indexes, so this branch always
            // runs for it.
            if (dtaGrid.GetSelectedRows().Contains(currentRow) == false)
            {
                dtaGrid.SelectedItems.Clear();
                // A -1 from a click outside any cell only clears the selection.
                if (currentRow >= 0)
                    dtaGrid.MakeRowCurrent(currentRow);
                return;
            }
            currentRow = -1;
        }

        public static DataGridCell GetCell(this DataGrid dtaGrid, DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = dtaGrid.FindVisualChildHelper<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    /* if the row has been virtualized away, call its ApplyTemplate() method 
                     * to build its visual tree in order for the DataGridCellsPresenter
                     * and the DataGridCells to be created */
                    rowContainer.ApplyTemplate();
                    presenter = dtaGrid.FindVisualChildHelper<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    // The column number indexes the cells presenter's generated containers. A cell
                    // that is not yet realized gives null here.
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    if (cell == null)
                    {
                        /* bring the column into view
                         * in case it has been virtualized away */
                        dtaGrid.ScrollIntoView(rowContainer, dtaGrid.Columns[column]);
                        // Second attempt after scrolling the column into view. It can still return
                        // null.
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }

        public static void MakeRowCurrent(this DataGrid dtaGrid, int rowIndex)
        {
            // Get the DataGridRow corresponding to the index
            object item = dtaGrid.Items[rowIndex];
            // ContainerFromItem gives null for a row that has not been realized. GetCell then
            // returns null, so only SelectedIndex changes.
            DataGridRow row = (DataGridRow)dtaGrid.ItemContainerGenerator.ContainerFromItem(item);

            // Using that row, get the DataGridCell object
            DataGridCell cell = dtaGrid.GetCell(row, 0);

            // Now try to give it focus
            if (cell != null)
            {
                cell.Focus();
                // After the cell takes focus, focus is asked to move to the next element from it.
                cell.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            // Selection is set last. Assigning SelectedIndex leaves this single row selected.
            dtaGrid.SelectedIndex = rowIndex;
        }
    }
}
