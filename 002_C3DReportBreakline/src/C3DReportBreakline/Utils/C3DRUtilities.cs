/*
 * Error helpers. One writes a message to the active document's command line; the other builds a
 * text report of an exception from its type, HRESULT, message, stack trace and file line details.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.DatabaseServices;
using System.Text;
using System.Runtime.InteropServices;

namespace C3DReportBreakline.Utils
{
    public static class C3DRUtilities
    {
        public static void WriteErrorMessage(string methodName, string errorMessage)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The leading newline starts the message on its own command-line line.
            doc.Editor.WriteMessage("\nError in " + methodName + ": " + errorMessage);
        }

        public static string GetExceptionInfo(Exception ex)
        {
            StringBuilder msgBld = new StringBuilder();

            string errorMesg = null;
            Int32 hr = Marshal.GetHRForException(ex);
            // The HRESULT is printed as eight hex digits, so 255 appears as 0x000000FF.
            errorMesg = ex.GetType().ToString() + "(0x" + hr.ToString("X8") + "): " + ex.Message + Environment.NewLine;
            errorMesg += ex.StackTrace + Environment.NewLine;
            msgBld.Append(errorMesg);


            var trace = new System.Diagnostics.StackTrace(ex, true);
            System.Diagnostics.StackFrame[] frames = trace.GetFrames();
            foreach (System.Diagnostics.StackFrame frame in frames)
            {
                // Frames without file and line data report 0 and are left out; that data needs
                // debug symbols.
                if (frame.GetFileLineNumber() > 0)
                {
                    msgBld.AppendLine("Line:" + frame.GetFileLineNumber() + " Filename: " + System.IO.Path.GetFileName(frame.GetFileName()));
                }
            }

            return msgBld.ToString();
        }
    }
}
