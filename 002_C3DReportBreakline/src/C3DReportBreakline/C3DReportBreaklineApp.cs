/*
 * Registers the plug-in with AutoCAD, hooks document events on load and defines the crossing
 * report command, which hands off to BreaklinePaletteSetItem. When a document becomes active, the
 * palette item is updated with that document's name in upper case. Before a document is
 * deactivated, the palette is hidden, so the palette follows the current drawing. The
 * created-document handler only checks for null.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using C3DReportBreakline.BreaklinesUI;
using System;
using System.Windows.Interop;

[assembly: ExtensionApplication(typeof(C3DReportBreakline.C3DReportBreaklineApp))]
namespace C3DReportBreakline
{
    public class C3DReportBreaklineApp : IExtensionApplication
    {
        public void Initialize()
        {
            // These handlers are attached once when the assembly loads, and Terminate does not
            // detach them.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDeactivated += DocumentManager_DocumentToBeDeactivated;
        }

        public void Terminate()
        {
        }

        #region Commands

        /// <summary>
        /// Picks a surface and shows the palette of the places where two of its breaklines cross.
        /// </summary>
        [CommandMethod("SurfaceCrossingBreaklineReport")]
        public void SurfaceCrossingBreaklineReportCommand()
        {
            BreaklinePaletteSetItem.BreaklinePaletteSetItemCommand();
        }

        #endregion

        private static void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            var currentDoc = e.Document;
            if (currentDoc == null)
                return;
        }

        private static void DocumentManager_DocumentActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            if (e.Document == null)
                return;

            BreaklinePaletteSetItem.UpdateInstance(e.Document.Name.ToUpper());
        }

        private static void DocumentManager_DocumentToBeDeactivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            if (e.Document == null)
                return;

            // Runs before the switch, while the outgoing document is still the current one.
            BreaklinePaletteSetItem.HidePalette();
        }
    }
}
