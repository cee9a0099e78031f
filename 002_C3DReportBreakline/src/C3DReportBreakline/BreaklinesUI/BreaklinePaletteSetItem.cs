using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using C3DReportBreakline.Models;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace C3DReportBreakline.BreaklinesUI
{
    /// <summary>
    /// The crossing breaklines palette: one CrossingBreaklinesCtrl with its CrossingBreaklinesMainVM
    /// per drawing, keyed by the upper-cased drawing name. Only the active drawing's palette shows.
    /// </summary>
    public class BreaklinePaletteSetItem
    {
        #region Fields

        private static readonly Dictionary<string, BreaklinePaletteSetItem> _items = new Dictionary<string, BreaklinePaletteSetItem>();
        private static BreaklinePaletteSetItem _currentItem;
        private PaletteSet _paletteSet;

        #endregion

        #region Properties

        private CrossingBreaklinesMainVM MainVM { get; } = new CrossingBreaklinesMainVM();

        #endregion

        #region Methods

        /// <summary>
        /// Makes the drawing's palette the current one, and shows it again when it was showing before
        /// the drawing was left.
        /// </summary>
        public static void UpdateInstance(string docName)
        {
            if (!_items.TryGetValue(docName, out _currentItem))
            {
                _currentItem = new BreaklinePaletteSetItem();
                _items.Add(docName, _currentItem);
            }
            if (_currentItem.MainVM.IsPaletteVisibile)
                _currentItem.ShowPalette();
        }

        /// <summary>
        /// Hides the current palette; it keeps IsPaletteVisibile so it comes back with its drawing.
        /// </summary>
        public static void HidePalette()
        {
            if (_currentItem?._paletteSet != null)
                _currentItem._paletteSet.Visible = false;
        }

        /// <summary>
        /// Picks a surface, fills the palette with the crossings of its breaklines and shows it.
        /// </summary>
        public static void BreaklinePaletteSetItemCommand()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            UpdateInstance(doc.Name.ToUpper());
            ObjectId surfaceId = PickSurface(doc);
            if (surfaceId.IsNull)
                return;

            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                _currentItem.MainVM.LoadCrossingDatas((TinSurface)tr.GetObject(surfaceId, OpenMode.ForRead));
                tr.Commit();
            }
            _currentItem.MainVM.IsPaletteVisibile = true;
            _currentItem.ShowPalette();
        }

        /// <summary>
        /// Offers the drawing's TIN surfaces in SelectSurfaceWindow; Select Again picks one on screen
        /// and offers the window again with it chosen. Null when cancelled or none is chosen.
        /// </summary>
        private static ObjectId PickSurface(Document doc)
        {
            SurfaceSelect surfSelect = new SurfaceSelect();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId surfId in CivilApplication.ActiveDocument.GetSurfaceIds())
                {
                    if (tr.GetObject(surfId, OpenMode.ForRead) is TinSurface surf)
                        surfSelect.SurfaceItms.Add(new SurfaceItem { Name = surf.Name, Description = surf.Description, SurfObjId = surfId });
                }
                tr.Commit();
            }

            while (true)
            {
                surfSelect.SelectAgain = false;
                if (ShowSelectSurfaceWindow(surfSelect))
                    return surfSelect.SurfaceItm?.SurfObjId ?? ObjectId.Null;
                if (!surfSelect.SelectAgain)
                    return ObjectId.Null;

                PromptEntityOptions options = new PromptEntityOptions("\nSelect a surface: ");
                options.SetRejectMessage("\nThe object is not a surface.");
                options.AddAllowedClass(typeof(TinSurface), false);
                PromptEntityResult result = doc.Editor.GetEntity(options);
                if (result.Status == PromptStatus.OK)
                    surfSelect.SurfaceItm = surfSelect.SurfaceItms.First(s => s.SurfObjId == result.ObjectId);
            }
        }

        private static bool ShowSelectSurfaceWindow(SurfaceSelect surfSelect)
        {
            return Application.ShowModalWindow(new SelectSurfaceWindow(surfSelect)) == true;
        }

        /// <summary>
        /// The palette set and its control are made the first time the drawing's palette shows.
        /// </summary>
        private void ShowPalette()
        {
            if (_paletteSet == null)
            {
                _paletteSet = new PaletteSet("Crossing Breaklines");
                _paletteSet.AddVisual("Crossing Breaklines", new CrossingBreaklinesCtrl { DataContext = MainVM });
            }
            _paletteSet.Visible = true;
        }

        #endregion
    }
}
