/*
 * A dialog that lets the user pick a surface from the SurfaceSelect given as its data context. OK
 * returns true and Cancel returns false. Select Again also returns false but sets SelectAgain, so
 * the caller can tell it apart from a cancel. SurfaceItem pairs a surface's name and description
 * with its ObjectId.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using AeccSHPUI.Themes;

namespace C3DReportBreakline.BreaklinesUI
{
    /// <summary>
    /// Interaction logic for SelectSurfaceWindow.xaml
    /// </summary>
    public partial class SelectSurfaceWindow : Window
    {
        public SelectSurfaceWindow( SurfaceSelect surfSelect)
        {

            InitializeComponent();
            this.DataContext = surfSelect;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void buttonSelectAgain_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SurfaceSelect).SelectAgain = true;
            // DialogResult is the same as for Cancel here, so callers must read SelectAgain to
            // know the user wants to pick again.
            DialogResult = false;
            Close();
        }
    }

    public class SurfaceSelect
    {

        public SurfaceItem SurfaceItm { get; set; }

        public List<SurfaceItem> SurfaceItms { get; set; }
        public bool SelectAgain { get; set; }
        
        public SurfaceSelect()
        {
            SelectAgain = false;
            // The list starts empty rather than null, so bindings and callers can add items at
            // once.
            SurfaceItms  = new List<SurfaceItem> ();
        }



    }

    public class SurfaceItem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ObjectId SurfObjId { get; set; }

    }
}
