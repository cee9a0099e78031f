/*
 * Gives the report code its Civil 3D COM objects and a few shell helpers. AeccApp and
 * AeccSurveyApp build and initialise a new application object from the running AutoCAD COM
 * application on every read. AeccDoc, AeccSurveyDoc and AeccDb reach the active document and
 * database through those two properties. InitCivil3D checks that a document and a database exist,
 * then makes sure the breaking tools ARX module is loaded. OpenHelp and OpenFileByDefaultBrowser
 * hand a topic or a path to AutoCAD or Windows and drop any exception.
 */
using Autodesk.AutoCAD.Runtime;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Exception = System.Exception;

namespace BreakingReports
{
    partial class ReportUtilities
    {
        #region External Calls

        /// <summary>
        /// Windows call that returns the current user's default locale identifier.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetUserDefaultLCID();

        #endregion External Calls

        #region Fields

        // Help File Info
        public const string IDH_AECC_SURFACE_CROSSING_BREAKLINE_REPORT_DLG = "IDH_AECC_SURFACE_CROSSING_BREAKLINE_REPORT_DLG";
        /// <summary>
        /// Help topic string for OpenHelp; like the constant above, its value is its own name.
        /// </summary>
        public const string IDH_AECC_SURFACE_BREAKLINE_CHECK_REPORT_DLG = "IDH_AECC_SURFACE_BREAKLINE_CHECK_REPORT_DLG";

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the Autodesk.AECC.Interop.UiLand.IAeccApplication
        /// </summary>
        public static Autodesk.AECC.Interop.UiLand.IAeccApplication AeccApp
        {
            // No instance is cached: each read constructs and initialises another application
            // object, and every read of AeccDoc or AeccDb comes through here again.
            get
            {
                Autodesk.AECC.Interop.UiLand.IAeccApplication functionReturnValue;
                Autodesk.AECC.Interop.UiLand.AeccApplicationClass AeccApp;
                AeccApp = new Autodesk.AECC.Interop.UiLand.AeccApplicationClass();
                // The managed AcadApplication is typed as object, so it is cast to the interop
                // type that Init takes.
                Autodesk.AutoCAD.Interop.AcadApplication oAcad = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                AeccApp.Init(oAcad);
                functionReturnValue = AeccApp;
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Gets the Autodesk.AECC.Interop.UiSurvey.IAeccSurveyApplication
        /// </summary>
        public static Autodesk.AECC.Interop.UiSurvey.IAeccSurveyApplication AeccSurveyApp
        {
            // Built the same way as AeccApp, but for the survey application, and again without
            // caching.
            get
            {
                Autodesk.AECC.Interop.UiSurvey.IAeccSurveyApplication functionReturnValue;
                Autodesk.AECC.Interop.UiSurvey.AeccSurveyApplicationClass AeccSurveyApp;
                AeccSurveyApp = new Autodesk.AECC.Interop.UiSurvey.AeccSurveyApplicationClass();
                Autodesk.AutoCAD.Interop.AcadApplication oAcad = (Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
                AeccSurveyApp.Init(oAcad);
                functionReturnValue = AeccSurveyApp;
                return functionReturnValue;
            }
        }

        /// <summary>
        /// Gets the active Autodesk.AECC.Interop.UiSurvey.IAeccSurveyDocument
        /// </summary>
        public static Autodesk.AECC.Interop.UiSurvey.IAeccSurveyDocument AeccSurveyDoc
        {
            get
            {
                return (Autodesk.AECC.Interop.UiSurvey.IAeccSurveyDocument)AeccSurveyApp.ActiveDocument;
            }
        }

        /// <summary>
        /// Gets the active Autodesk.AECC.Interop.UiLand.IAeccDocument
        /// </summary>
        public static Autodesk.AECC.Interop.UiLand.IAeccDocument AeccDoc
        {
            get
            {
                return (Autodesk.AECC.Interop.UiLand.IAeccDocument)AeccApp.ActiveDocument;
            }
        }

        /// <summary>
        /// Gets the active Autodesk.AECC.Interop.Land.IAeccDatabase
        /// </summary>
        public static Autodesk.AECC.Interop.Land.IAeccDatabase AeccDb
        {
            // Goes through AeccDoc, so it is null when there is no active document.
            get
            {
                return (Autodesk.AECC.Interop.Land.IAeccDatabase)AeccDoc?.Database;
            }
        }
        #endregion Properties

        #region Methods

        public static bool InitCivil3D()
        {
            // The non-short-circuit | evaluates both operands, so AeccDb is read, and another
            // application object built, even when AeccDoc is already null.
            if (AeccDoc is null | AeccDb is null)
            { return false; }

            // Loading happens only after both checks pass.
            LoadArxBreakingTools();

            return true;
        }

        private static void LoadArxBreakingTools()
        {
            string[] mArray = SystemObjects.DynamicLinker.GetLoadedModules().Cast<string>().ToArray();
            bool arx_loaded = false;
            int i = 0;
            while (i < mArray.Length)
            {
                // Each string the linker lists is compared whole and case-sensitively against the
                // module name.
                if (mArray[i] == "aeccuibreakingtools.arx")
                {
                    arx_loaded = true;
                    break;
                }
                checked { ++i; }
            }

            if (arx_loaded)
                return;

            // Reached only when no listed module matched the name.
            SystemObjects.DynamicLinker.LoadModule("aeccuibreakingtools.arx", false, false);
        }

        /// <summary>
        /// Opens the help with a specified topic
        /// </summary>
        /// <param name="topic">The help topic to open</param>
        public static void OpenHelp(string topic)
        {
            try
            {
                // Passes an empty help file argument with the topic; any failure is swallowed, so
                // a missing topic gives no message.
                Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(string.Empty, topic);
            }
            catch (Exception ex)
            {
            }
        }

        public static void OpenFileByDefaultBrowser(string fileName)
        {
            try
            {
                // UseShellExecute set to true lets Windows open the path with its associated
                // program; failures are swallowed here too.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName) { UseShellExecute = true });
            }
            catch (Exception ex)
            { }
        }
        #endregion Methods
    }
}
