using C3DReportPointAlignTable.Utilities;
using C3DReportPointAlignTable.WPFControls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace C3DReportPointAlignTable.Points
{
	/// <summary>
	/// Interaction logic for ReportSettingsWindow.xaml
	/// </summary>
	public partial class ReportSettingsWindow : Window
	{
		public string originalSettingName { get; set; }
		public ReportSetting ReportSettingEditted { get; set; }
		public ObjectProperty DefObjProperty { get; set; } = null;
		public List<string> ExistNames {get; set;}
		
		public ReportSettingsWindow(ReportSetting reportSttng, List<string> existingNames)
		{
			this.InitializeComponent();
			this.SourceInitialized += new EventHandler(Window_SourceInitialized);

			// get property
			ObjectProperty defProperty = PointsStaOffsetData.PointProperties[0];
			// The name is kept before any edit so that OK can tell an unchanged name from a new
			// one.
			originalSettingName = reportSttng.Name;
			// get a copy
			this.ReportSettingEditted = reportSttng.GetCopy();
			this.DataContext = ReportSettingEditted;
			this.DefObjProperty = defProperty;
			this.ExistNames = existingNames;
		}

		private void Window_SourceInitialized(object sender, EventArgs e)
		{
			HideMinMaxButtons.HideMinMax(sender);
		}

		private void buttonUpUp_Click(object sender, RoutedEventArgs e)
		{
			// Move all highlighted rows to the top
			DataGrid dg = this.dataGridHeaderInfo;
			ReportSetting setting = this.DataContext as ReportSetting;
			// Rows are moved in selection order. The row processed last ends at index 0, so the
			// selected rows can end up in reverse order.
			foreach (HeaderInformation header in dg.SelectedItems)
			{
				int idx = setting.HeaderInfo.IndexOf(header);
				if (idx > 0)
				{
					setting.HeaderInfo.Move(idx, 0);
				}
			}
		}

		private void buttonUp_Click(object sender, RoutedEventArgs e)
		{
			// Move all highlighted rows up 1
			DataGrid dg = this.dataGridHeaderInfo;
			ReportSetting setting = this.DataContext as ReportSetting;
			foreach (HeaderInformation header in dg.SelectedItems)
			{
				int idx = setting.HeaderInfo.IndexOf(header);
				// The check idx > 0 skips both the first row and a header that is not found (-1).
				if (idx > 0)
				{
					setting.HeaderInfo.Move(idx, idx - 1);
				}
			}
		}

		private void buttonDown_Click(object sender, RoutedEventArgs e)
		{
			// Move all highlighted rows down 1
			DataGrid dg = this.dataGridHeaderInfo;
			ReportSetting setting = this.DataContext as ReportSetting;
			foreach (HeaderInformation header in dg.SelectedItems.Cast<HeaderInformation>().OrderByDescending(h => setting.HeaderInfo.IndexOf(h)).ToList())
			{
				int idx = setting.HeaderInfo.IndexOf(header);
				if (idx != -1 && idx < setting.HeaderInfo.Count - 1)
				{
					setting.HeaderInfo.Move(idx, idx + 1);
				}
			}
		}

        private void buttonDownDown_Click(object sender, RoutedEventArgs e)
        {
			// Move all highlighted rows to the bottom
			DataGrid dg = this.dataGridHeaderInfo;
			ReportSetting setting = this.DataContext as ReportSetting;
			foreach (HeaderInformation header in dg.SelectedItems)
			{
				int idx = setting.HeaderInfo.IndexOf(header);
				// A row already at the bottom is skipped. Each moved row goes to the end, so the
				// row processed last ends up last.
				if (idx != -1 && idx < setting.HeaderInfo.Count - 1)
				{
					setting.HeaderInfo.Move(idx, setting.HeaderInfo.Count - 1);
				}
			}
		}

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
			// check if name is duplicate
			ReportSetting sttng = this.DataContext as ReportSetting;
			// Keeping the setting's own name is always allowed. List.Contains compares
			// case-sensitively, so "Abc" and "abc" count as different names.
			if (originalSettingName != sttng.Name && this.ExistNames.Contains(sttng.Name))
			{
				string msg = "The name you entered (" + sttng.Name + ") is a duplicate. Please enter a new name.";
				string msgTitle = "Autodesk Civil 3D";
				MessageBoxButton desButtons = MessageBoxButton.OK;
				MessageBoxImage desIcon = MessageBoxImage.Warning;
				MessageBox.Show(msg, msgTitle, desButtons, desIcon);

				return;
			}

			this.DialogResult = true;
			this.Close();
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void buttonAddRow_Click(object sender, RoutedEventArgs e)
		{
			ReportSetting rSetting = this.DataContext as ReportSetting;
			// If the datagrid row is selected, we insert new row below selected row
			// If no datagrid row is selected, we create a new row at the end.
			DataGrid dg = this.dataGridHeaderInfo;
			// -1 means no selection, so the new row is appended. Otherwise moveIndex is the
			// highest selected index, for example rows 1 and 3 selected gives an insert at 4.
			int moveIndex = -1;

			// loop over all the selected items
			foreach (HeaderInformation header in dg.SelectedItems)
			{
				// get the index of the selected item in the data grid items
				int selectedItemIndex = rSetting.HeaderInfo.IndexOf(header);
				if (selectedItemIndex > moveIndex)
				{
					moveIndex = selectedItemIndex;
				}
			}

			// create a new row
			HeaderInformation headerNew = new HeaderInformation(DefObjProperty);

			// insert below the last selected item
			if (moveIndex > -1)
			{
				rSetting.HeaderInfo.Insert(moveIndex + 1, headerNew);
			}
			else
			{
				rSetting.HeaderInfo.Add(headerNew);
			}

			// This scrolls to the end even when the row was inserted in the middle.
			this.ScrollToLastRow();
		}

		private void buttonRemoveRow_Click(object sender, RoutedEventArgs e)
		{
			// Remove selected row from the data grid
			// If no datagrid row is selected, don't do anything
			// loop over all the selected items
			ReportSetting rSetting = this.DataContext as ReportSetting;
			DataGrid dg = this.dataGridHeaderInfo;
			// The selection is copied first because removing rows changes SelectedItems while it
			// is being enumerated.
			List<HeaderInformation> toRemove = new List<HeaderInformation>();
			foreach (HeaderInformation header in dg.SelectedItems)
			{
				toRemove.Add(header);
			}
			foreach (HeaderInformation header in toRemove)
			{
				rSetting.HeaderInfo.Remove(header);
			}
		}

        private void Context_New(object sender, RoutedEventArgs e)
        {
			ReportSetting rSetting = this.DataContext as ReportSetting;
			HeaderInformation headerNew = new HeaderInformation(DefObjProperty);
			rSetting.HeaderInfo.Add(headerNew);

			this.ScrollToLastRow();
		}

        private void Context_Copy(object sender, RoutedEventArgs e)
        {
			ReportSetting rSetting = this.DataContext as ReportSetting;
			// This is keyed by index. A duplicate key would make Add throw.
			Dictionary<int, HeaderInformation> toCopies = new Dictionary<int, HeaderInformation>();
			int maxIdx = 0;
			foreach (HeaderInformation header in dataGridHeaderInfo.SelectedItems)
			{
				int idx = rSetting.HeaderInfo.IndexOf(header);
				if (idx > maxIdx)
				{
					maxIdx = idx;
				}
				toCopies.Add(idx, header);
			}
			// Copies are inserted at the same slot in descending index order, so they end up in
			// the original order. For example, with rows 1 and 3 selected, the copy of 3 goes to 4
			// and then the copy of 1 goes to 4, giving copy1, copy3.
			foreach (HeaderInformation hdr in toCopies.OrderByDescending(h => h.Key).Select(h => h.Value).ToList())
			{
				rSetting.HeaderInfo.Insert(maxIdx + 1, hdr.GetCopy());
			}
		}

        private void Context_Delete(object sender, RoutedEventArgs e)
        {
			ReportSetting rSetting = this.DataContext as ReportSetting;
			// Remove selected row from the data grid
			// If no datagrid row is selected, don't do anything
			// loop over all the selected items
			List<HeaderInformation> toRemove = new List<HeaderInformation>();
			foreach (HeaderInformation header in dataGridHeaderInfo.SelectedItems)
			{
				toRemove.Add(header);
			}
			foreach (HeaderInformation header in toRemove)
			{
				rSetting.HeaderInfo.Remove(header);
			}
		}

		private void ScrollToLastRow()
		{
			if (this.dataGridHeaderInfo.Items.Count > 0)
			{
				// This relies on the grid's first visual child being a Decorator that wraps a
				// ScrollViewer. With any other template it silently does nothing.
				DependencyObject border = VisualTreeHelper.GetChild(this.dataGridHeaderInfo, 0);
				if (border is Decorator b)
				{
					if (b.Child is ScrollViewer sv)
					{
						sv.ScrollToEnd();
					}
				}
			}
		}

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_PAT_REPORT_SETTINGS_DLG");
        }
    }
}
