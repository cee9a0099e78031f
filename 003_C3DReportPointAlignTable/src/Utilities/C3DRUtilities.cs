/*
 * Reports errors on the active document's command line and turns an exception into a text block
 * holding its type, HRESULT, message, stack trace and the file line of each frame that has one.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace C3DReportPointAlignTable.Utilities
{
    public static class C3DRUtilities
    {
        public static void WriteErrorMessage(string methodName, string errorMessage)
        {
            Document doc = AcAp.DocumentManager.MdiActiveDocument;
            // The leading newline puts the message on its own command-line row.
            doc.Editor.WriteMessage("\nError in " + methodName + ": " + errorMessage);
        }
        public static string GetExceptionInfo(Exception ex)
        {
            string exceptionInfo = null;

            // The HRESULT is printed as eight upper-case hex digits, so a value of 1 appears as
            // 0x00000001.
            exceptionInfo = ex.GetType().ToString() + "(0x" + Marshal.GetHRForException(ex).ToString("X8") + "): " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;

            // Passing true asks for file and line data, which frames only carry when debug symbols
            // are available.
            StackTrace stackTrace = new StackTrace(ex, true);
            StackFrame[] stackFrames = stackTrace.GetFrames();

            foreach (StackFrame sf in stackFrames)
            {
                if (sf.GetFileLineNumber() > 0)
                {
                    exceptionInfo += "Line:" + sf.GetFileLineNumber() + " Filename: " + System.IO.Path.GetFileName(sf.GetFileName()) +  Environment.NewLine;
                }
            }

            return exceptionInfo;
        }
    }
}
