/*
 * Small helpers shared by commands. One prints an error on the active drawing's command line and
 * returns it. One formats an exception with its HRESULT and the source locations of its frames.
 * One asks the user for a drawing file, opening the dialog in the last folder chosen, which is
 * stored through the FileDialog extension methods under a CommandSettings key.
 */
using System;
using System.Runtime.InteropServices;

using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AeccSHPImportExportApp.Extensions;


namespace AeccSHPImportExportApp.Utilities
{
    public static class C3DRUtilities
    {
        /// <summary>
        /// Builds the text from the localized "Error in" resource, the method name and the message,
        /// then prints it on a new line of the active document's editor. It needs an open active
        /// document. It returns the same text so the caller can log or rethrow it.
        /// </summary>
        public static string WriteErrorMessage(string methodName, string errorMessage)
        {
            string fullErrorMsg = Properties.Resources.Error_in_ + methodName + ": " + errorMessage;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + fullErrorMsg);
            return fullErrorMsg;
        }
        /// <summary>
        /// Returns exception message with stack trace and similar extra details
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionInfo(Exception ex)
        {
            if (ex == null) return "null exception";
            string s = null;
            // The HRESULT is printed as eight hex digits, and negative values show in two's
            // complement: -1 prints as 0xFFFFFFFF.
            int hr = Marshal.GetHRForException(ex);
            s = ex.GetType().ToString() +
                "(0x" + hr.ToString("X8") + "): " + ex.Message + Environment.NewLine +
                ex.StackTrace + Environment.NewLine;
            System.Diagnostics.StackTrace t = new System.Diagnostics.StackTrace(ex, true);
            foreach (System.Diagnostics.StackFrame frame in t.GetFrames())
            {
                if (frame.GetFileLineNumber() > 0)
                {
                    s += "Line:" + frame.GetFileLineNumber() +
                        " Filename: " + System.IO.Path.GetFileName(frame.GetFileName()) + Environment.NewLine;
                }
            }
            return s;
        }
        /// <summary>
        /// Has DialogResult OK version
        /// </summary>
        /// <returns>
        /// Drawing location
        /// </returns>
        public static string GetDrawingLocation()
        {
            // The filter comes from a resource string, and FilterIndex 1 selects its first entry.
            // RestoreDirectory puts the process current directory back after the dialog closes.
            System.Windows.Forms.OpenFileDialog FileDiag = new System.Windows.Forms.OpenFileDialog();
            FileDiag.Filter = Properties.Resources.Drawing_dwgdwgAll_files_;
            FileDiag.FilterIndex = 1;
            FileDiag.RestoreDirectory = true;
            // Opens at the folder saved under this key. After OK, the chosen file's folder is
            // stored back under the same key for the next call.
            FileDiag.GetInitialDirectoryAndApply(CommandSettings.InitialDirectoryGetDrawingLocationKey);
            if (FileDiag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FileDiag.SaveInitialDirectory(CommandSettings.InitialDirectoryGetDrawingLocationKey, System.IO.Path.GetDirectoryName(FileDiag.FileName));
                try
                {
                    return FileDiag.FileName;
                }
                catch (Exception ex)
                {
                    C3DRUtilities.WriteErrorMessage("OnOpenBlock", ex.Message);
                }
                finally
                {
                    FileDiag.Dispose();
                }
            }
            // Reached when the user cancels or closes the dialog, so callers must handle null.
            return (null);
        }
    }
}
