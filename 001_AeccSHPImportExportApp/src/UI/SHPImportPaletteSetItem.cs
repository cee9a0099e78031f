using System.Collections.Generic;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.UI.Palettes;
using Autodesk.AutoCAD.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.UI
{
    /// <summary>
    /// The SHP data manager palette: one SHPImportUserControl over the drawing's SHPDwgInfo per
    /// drawing, keyed by the upper-cased drawing name. Only the active drawing's palette shows.
    /// </summary>
    public class SHPImportPaletteSetItem
    {
        #region Fields

        private const string PaletteName = "SHP Data Manager";
        private static readonly Dictionary<string, SHPImportPaletteSetItem> _items = new Dictionary<string, SHPImportPaletteSetItem>();
        private static SHPImportPaletteSetItem _currentItem;
        private readonly string _docName;
        private PaletteSet _paletteSet;

        #endregion

        #region Constructors

        private SHPImportPaletteSetItem(string docName)
        {
            _docName = docName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the drawing's palette the current one: the palette of the drawing left hides, and
        /// this drawing's shows again when it was showing. "" (no drawing) leaves none current.
        /// </summary>
        public static void UpdateInstance(string docName)
        {
            if (_currentItem?._paletteSet != null)
            {
                _currentItem._paletteSet.Visible = false;
            }
            _items.TryGetValue(docName.ToUpper(), out _currentItem);
            _currentItem?.ShowIfVisible();
        }

        /// <summary>
        /// Shows the active drawing's palette, made the first time it is asked for.
        /// </summary>
        public static void SHPImportPaletteSetItemCommand()
        {
            string docName = Application.DocumentManager.MdiActiveDocument.Name;
            if (!_items.TryGetValue(docName.ToUpper(), out _currentItem))
            {
                _currentItem = new SHPImportPaletteSetItem(docName);
                _items.Add(docName.ToUpper(), _currentItem);
            }
            _currentItem.ShowPalette();
        }

        private void ShowIfVisible()
        {
            if (SHPDwgInfo.GetInstance(_docName).IsPaletteVisibile)
            {
                ShowPalette();
            }
        }

        /// <summary>
        /// The palette set and its control are made the first time the drawing's palette shows.
        /// </summary>
        private void ShowPalette()
        {
            if (_paletteSet == null)
            {
                _paletteSet = new PaletteSet(PaletteName);
                _paletteSet.AddVisual(PaletteName, new SHPImportUserControl(_docName));
            }
            SHPDwgInfo.GetInstance(_docName).IsPaletteVisibile = true;
            _paletteSet.Visible = true;
        }

        #endregion
    }
}
