/*
 * Registers the drawing commands that import shapefile survey data, export selected points or
 * linear entities back to shapefiles, save property set data to XML, and start the trim, palette,
 * survey-database and xref-copy tools. The import command reads settings from a modal window and
 * finds or creates a named import event for the drawing. It resolves each file already in the
 * drawing through a task dialog whose choice can be reused for later conflicts. It then hands each
 * file to the connection and merges the event's points and feature lines into the per-drawing
 * lists before refreshing the grids. Most commands reset the shared Logger first and write it
 * under a command-specific key at the end or on failure.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AeccSHPImportExportApp.Connections;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Palette;
using AeccSHPImportExportApp.UI.Utilities;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Properties;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.LayerManager;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.Export;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Trim;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Publishing;
using Autodesk.Windows;
using OSGeo.FDO.Schema;
using AeccSHPImportExportApp.SurveyDatabase;
using AeccSHPImportExportApp.XCopy;
using System.Runtime.CompilerServices;

namespace AeccSHPImportExportApp.Commands
{
    /// <summary>
    /// Command class; the methods marked with CommandMethod are the entry points, and the static
    /// handlers below react to document and database events.
    /// </summary>
    public class AeccSHPImportExportApp
    {
        public enum DuplicateFileDo
        {
            Skip,
            EraseExisting,
            Ignore
        }

        [CommandMethod("ImportSHPSurveyData")]
        public void ImportSHPSurveyDataCommand()
        {
            // Every command works on the document that is active when it is typed.
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            try
            {
                // The Logger is shared by all commands, so it is cleared here and the entries
                // gathered during this import are written under "IMPORT".
                Logger.ResetLog();

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var cmdSettings = new AllSettings();

                    // The window edits cmdSettings through its DataContext, which is read back
                    // below once the user confirms.
                    ImportUIWindow importUiWindow = new ImportUIWindow(cmdSettings);
                    Application.ShowModalWindow(importUiWindow);

                    // A cancelled window skips all work, but the transaction is still committed
                    // below.
                    if (importUiWindow.DialogResult.Value)
                    {
                        // Import data is kept per drawing, keyed by the document name.
                        SHPDwgInfo shpDwgInfo = SHPDwgInfo.GetInstance(doc.Name);

                        cmdSettings = importUiWindow.DataContext as AllSettings;
                        // The chosen settings are saved first, then the feature line, COGO point
                        // and property set settings are loaded from their files for use during
                        // processing.
                        cmdSettings.SaveSettings();
                        cmdSettings.LoadFeatureLineSettingsFromFile();
                        cmdSettings.LoadCogoPointSettingsFromFile();
                        cmdSettings.LoadPropertySetsSettingsFromFile();

                        // Without a shapefile provider nothing can be read, so the command reports
                        // it and stops before any file is touched.
                        if (!AeccSHPImportExportConnection.GetProvider())
                        {
                            ed.WriteMessage($"\n{Resources.Unable_to_find_the_SHP_file_provider}");
                            tr.Commit();
                            return;
                        }

                        cmdSettings.GetFeatureLineAndCogoPointNames();

                        // These three values carry the duplicate-file choice from one
                        // HasExistingSHPImport call to the next, so a "do this for all conflicts"
                        // answer applies to the rest of the files in this run.
                        var doSameDuplicateAction = false;
                        var DuplicateAction = "";
                        var shouldSkip = false;
                        // Maps the path of each shapefile already imported into the drawing to the
                        // objects created from it; used to detect re-imports.
                        Dictionary<string, List<ObjectId>> existingObjIdsBySHPFile = AeccSHPImportExportApplication.GetExistingObjectIdsBySHPFile();

                        // An event with the same name is reused, so files imported under a name
                        // already in use are added to that event rather than to a new one.
                        List<SHPImportEvent> importEvents = shpDwgInfo.ImportEvents.SHPImportEventsCollection
                            .Where(i => i.ImportEventName == cmdSettings.ImportEventName).ToList();

                        SHPImportEvent SSHPImportEvent;
                        var isNew = false;
                        if (importEvents.Count() > 0)
                        {
                            SSHPImportEvent = importEvents[0];
                        }
                        else
                        {
                            // A new event is created with the current time as its import date and
                            // is only added to the drawing's collection after every file has been
                            // processed.
                            SSHPImportEvent = new SHPImportEvent(shpDwgInfo.ImportEvents)
                            {
                                ImportDate = DateTime.Now,
                                ImportEventName = cmdSettings.ImportEventName,
                                NeedsRefreshing = false
                            };
                            isNew = true;
                        }

                        // Static connection state that later processing calls can read, since it
                        // is set before any file is processed.
                        AeccSHPImportExportConnection.CurrentImportEventName = cmdSettings.ImportEventName;

                        cmdSettings.CurrentSettingSet.SetDefaultSiteObjId();

                        foreach (ImportFileInfo fileName in cmdSettings.SHPFileNames)
                        {
                            // Returns true only when this file matches an earlier import; by then
                            // the user's choice has been applied, including erasing the old
                            // objects for "Erase".
                            if (HasExistingSHPImport(existingObjIdsBySHPFile, ref doSameDuplicateAction, ref DuplicateAction,
                                    ref shouldSkip, fileName))
                            {
                                if (shouldSkip)
                                {
                                    continue;
                                }

                                // After an erase or append, the feature line and COGO point names
                                // are read again, so the next file is processed against the
                                // drawing as it now stands.
                                cmdSettings.GetFeatureLineAndCogoPointNames();
                            }

                            // Both timestamps are set on the connection for each file before
                            // ProcessSHPFile: the event's import date and the shapefile's last
                            // write time on disk.
                            AeccSHPImportExportConnection.ImportDateTime = SSHPImportEvent.ImportDate;
                            AeccSHPImportExportConnection.CurrentSHPFileDateTime = File.GetLastWriteTime(fileName.PathAndFileName);
                            SHPFile importedFile = AeccSHPImportExportConnection.ProcessSHPFile(fileName, cmdSettings, SSHPImportEvent);
                            // A null result means no file record was produced, so nothing is added
                            // to the event.
                            if (importedFile != null)
                            {
                                SSHPImportEvent.SSHPFiles.Add(importedFile);
                            }

                            // Lets Windows handle pending messages between files, so the
                            // application keeps responding during a long import.
                            System.Windows.Forms.Application.DoEvents();

                            Logger.ShpFileProcessed++;
                        }

                        // Only a new event needs adding; a reused one is already in the
                        // collection.
                        if (isNew)
                        {
                            shpDwgInfo.ImportEvents.SHPImportEventsCollection.Add(SSHPImportEvent);
                            shpDwgInfo.QueriesNeedsRefreshing = true;
                            shpDwgInfo.RefreshDrawingList();
                        }

                        // Walks every file the event holds and appends its points and feature
                        // lines to the drawing-wide lists; files with zero counts add nothing.
                        foreach (SHPFile shpFile in SSHPImportEvent.SSHPFiles)
                        {
                            if (shpFile.PointCount > 0)
                            {
                                shpDwgInfo.SHPPoints.Points.AddRange(shpFile.SHPPoints.Points);
                            }
                            if (shpFile.FeatureLineCount > 0)
                            {
                                shpDwgInfo.SHPFeatureLines.SHPFeatureLinesCollection.AddRange(
                                    shpFile.SHPFeatureLines.SHPFeatureLinesCollection);
                            }
                        }

                        // The query, drawing list, feature line and point refreshes run before the
                        // data grids are notified, so the grids show the merged data.
                        shpDwgInfo.QueriesNeedsRefreshing = true;
                        shpDwgInfo.RefreshDrawingList();

                        shpDwgInfo.RefreshFeatureLines();
                        shpDwgInfo.RefreshPoints();
                        shpDwgInfo.FeatureLineNeedsRefreshing = true;

                        shpDwgInfo.NotifyDataGrids();

                        Logger.WriteLog("IMPORT");
                    }

                    tr.Commit();
                }
            }
            catch (System.Exception exception)
            {
                // "UserEndedCommand" marks a run the user ended, so it is not logged as an error,
                // but the log is still written.
                if (exception.Message != "UserEndedCommand")
                {
                    Logger.AddErrorMessage(@"Import Error", exception.Message);
                }
                Logger.WriteLog("IMPORT");
            }
        }

        /// <summary>
        /// Checks whether a shapefile has already been imported and, if it has, asks what to do or
        /// reuses the earlier answer. Returns true for a match whatever the choice, and sets
        /// shouldSkip only for "Skip".
        /// </summary>
        private static bool HasExistingSHPImport(Dictionary<string, List<ObjectId>> existingObjIdsBySHPFile,
            ref bool doSameDuplicateAction, ref string DuplicateAction, ref bool shouldSkip, ImportFileInfo fileName)
        {
            List<ObjectId> existingObjIds = null;

            var importFileInfo = new FileInfo(fileName.PathAndFileName);

            // Files are matched on parent folder name plus file name, ignoring case and the rest
            // of the path. For example C:\a\Survey\pts.shp and D:\x\SURVEY\PTS.SHP both give
            // survey/pts.shp and count as the same file.
            var fileWithFolder = importFileInfo.Directory.Name + "/" + importFileInfo.Name;

            foreach (var fileNameAsString in existingObjIdsBySHPFile.Keys)
            {
                var fileInfo = new FileInfo(fileNameAsString);
                var hashFile = fileInfo.Directory.Name + "/" + fileInfo.Name;

                if (fileWithFolder.ToLower() == hashFile.ToLower())
                {
                    // The first key that matches wins; its object list marks the file as a
                    // duplicate.
                    existingObjIdsBySHPFile.TryGetValue(fileNameAsString, out existingObjIds);
                    break;
                }
            }

            if (existingObjIds != null)
            {
                var whatToDo = "";
                var neverAgain = false;

                // Once the user has ticked the verification box, the dialog is no longer shown and
                // the stored DuplicateAction is applied to each later conflict.
                if (!doSameDuplicateAction)
                {
                    var td = new Autodesk.Windows.TaskDialog
                    {
                        Width = 200,
                        WindowTitle = Resources.Existing_SHP_File_Data,
                        MainInstruction = string.Format(Resources.File_Imported, fileName.PathAndFileName),
                        UseCommandLinks = true,
                        MainIcon = Autodesk.Windows.TaskDialogIcon.Warning,
                        CanBeMinimized = false,
                        AllowDialogCancellation = false
                    };

                    // Button ids 0, 1 and 2 are translated by the callback into the action strings
                    // "Erase", "Ignore" and "Skip" used by the switch below.
                    td.Buttons.Add(new Autodesk.Windows.TaskDialogButton(0, Resources.Erase_and_Import));
                    td.Buttons.Add(new Autodesk.Windows.TaskDialogButton(1, Resources.Append));
                    td.Buttons.Add(new Autodesk.Windows.TaskDialogButton(2, Resources.Skip_Import));

                    td.VerificationText = Resources.Do_this_for_all_conflicts_;

                    td.Callback = (atd, e, sender) =>
                    {
                        if (e.Notification == TaskDialogNotification.ButtonClicked)
                        {
                            switch (e.ButtonId)
                            {
                                case 0: whatToDo = "Erase"; break;
                                case 1: whatToDo = "Ignore"; break;
                                case 2: whatToDo = "Skip"; break;
                            }
                        }

                        // If the dialog closes without a button having been pressed, the file is
                        // skipped.
                        if (e.Notification == TaskDialogNotification.Destroyed)
                        {
                            if (whatToDo == "")
                            {
                                whatToDo = "Skip";
                            }
                        }

                        // Any click on the verification box sets neverAgain; it is not cleared
                        // again within this dialog.
                        if (e.Notification == TaskDialogNotification.VerificationClicked)
                        {
                            neverAgain = true;
                        }

                        return false;
                    };

                    // Show blocks until the dialog closes, so whatToDo and neverAgain hold their
                    // final values when they are copied out.
                    td.Show(Application.MainWindow.Handle);

                    DuplicateAction = whatToDo;
                    doSameDuplicateAction = neverAgain;
                }

                // Reset for every duplicate, so a "Skip" on one file does not carry over to the
                // next unless the stored action is again "Skip".
                shouldSkip = false;
                switch (DuplicateAction)
                {
                    case "Skip":
                        shouldSkip = true;
                        break;
                    case "Erase":
                        // Erases the objects created by the earlier import of this file before it
                        // is imported again.
                        AeccSHPImportExportApplication.EraseExistingData(existingObjIds);
                        break;
                    // "Ignore" leaves the existing objects in place, so the file's data is
                    // appended alongside them.
                    case "Ignore":
                        break;
                }

                return true;
            }

            return false;
        }

        [CommandMethod("ExportSHPPropertySetToXML")]
        public void ExportSHPPropertySetToXmlCommand()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            try
            {
                Logger.ResetLog();

                PropertySetDWGInfo propertySetDwgInfo = new PropertySetDWGInfo();

                // The transaction only scopes reading the property set information; it is disposed
                // without a commit, so nothing in the drawing is changed.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // "PropSetExport" is passed through as given to select what the extension
                    // method gathers.
                    propertySetDwgInfo = db.GetPropertySetInformation("PropSetExport");
                }

                using (SaveFileDialog sf = new SaveFileDialog())
                {
                    sf.Title = Resources.Save_Property_Set_Information_File;
                    sf.Filter = Resources.XML_files_xmlxmlAll_files_;
                    // Cancelling the save dialog ends the command without writing a file or the
                    // log.
                    if (sf.ShowDialog() == DialogResult.OK)
                    {
                        // Create an XML serializer class that teaches the serializer how to process PropertySetDWGInfo objects 
                        XmlSerializer serializer =
                            new XmlSerializer(typeof(PropertySetDWGInfo));
                        using (TextWriter writer =
                            new StreamWriter(sf.FileName))
                        {

                            // Serialize the object, and close the TextWriter 
                            serializer.Serialize(writer, propertySetDwgInfo);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The log is written only when the export fails.
                Logger.AddErrorMessage(@"Export Property Set", ex.Message);
                Logger.WriteLog("PSToXML");
            }

        }

        [CommandMethod("ImportSHPPropertySetFromXML")]
        public void ImportSHPPropertySetToXmlCommand()
        {
            Logger.ResetLog();
            // All import work, including any file prompt and error logging, is done by the
            // application class.
            AeccSHPImportExportApplication.ImportPropertySetFromXML();
        }

        [CommandMethod("EditSHPFeatureLineSettings")]
        public void EditSHPFeatureLineSettingsCommand()
        {
            Logger.ResetLog();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // GetFeatureLineSettings is called with an empty string; the log is written
                    // only when it returns a non-empty result.
                    if (!string.IsNullOrEmpty(AeccSHPHelper.GetFeatureLineSettings("")))
                    {
                        Logger.WriteLog("FLXML");
                    }

                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage(@"Edit Feature Line Settings", ex.Message);
                Logger.WriteLog("FLXML");
            }
        }

        [CommandMethod("EditSHPCogoPointSettings")]
        public void EditSHPCogoPointSettingsCommand()
        {
            Logger.ResetLog();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Same pattern as the feature line settings command: a non-empty result from
                    // GetPointSettings causes the log to be written under "CPXML".
                    if (!string.IsNullOrEmpty(AeccSHPHelper.GetPointSettings("")))
                    {
                        Logger.WriteLog("CPXML");
                    }

                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Logger.AddErrorMessage(@"Edit Point Settings", ex.Message);
                Logger.WriteLog("CPXML");
            }
        }

        [CommandMethod("ImportSHPPalette")]
        public void ImportSHPPaletteCommand()
        {
            SHPImportPaletteSetItem.SHPImportPaletteSetItemCommand();
        }

        /// <summary>
        /// UsePickSet lets the command see objects selected before it starts, which
        /// RunExportCommand reads through SelectImplied.
        /// </summary>
        [CommandMethod("ExportSHPCogoPointSurveyData", CommandFlags.UsePickSet)]
        public void ExportSHPSurveyDataCommand()
        {
            RunExportCommand(true);
        }

        [CommandMethod("ExportSHPFeatureLineSurveyData", CommandFlags.UsePickSet)]
        public void ExportSHPFeatureLineSurveyDataCommand()
        {
            RunExportCommand(false);
        }

        [CommandMethod("PropertySetToolTipsOn")]
        public static void PropertySetToolTipsOn()
        {
            // Turns the ROLLOVERTIPS system variable on before enabling property set tooltips, and
            // also enables the property set file links.
            Application.SetSystemVariable("ROLLOVERTIPS", 1);
            AeccSHPImportExportApplication.PropertySetToolTipsOn();
            AeccSHPImportExportApplication.PropertySetFileLinksOn();
        }

        [CommandMethod("PropertySetToolTipsOff")]
        public static void PropertySetToolTipsOff()
        {
            AeccSHPImportExportApplication.PropertySetToolTipsOff();
        }

        [CommandMethod("PropertySetFileLinksOn")]
        public static void PropertySetFileLinksOn()
        {
            AeccSHPImportExportApplication.PropertySetFileLinksOn();
        }

        [CommandMethod("PropertySetFileLinksOff")]
        public static void PropertySetFileLinksOff()
        {
            AeccSHPImportExportApplication.PropertySetFileLinksOff();
        }

        /// <summary>
        /// Shared body of both export commands; isPoint chooses COGO point export (true) or feature
        /// line and polyline export (false). Order: preselection, then a filtered prompt, then the
        /// export window, then the export itself.
        /// </summary>
        private static void RunExportCommand(bool isPoint)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            try
            {
                Logger.ResetLog();

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    List<TypedValue> filterList = new List<TypedValue>();

                    // Reads the objects selected before the command started; the status is only OK
                    // when there was such a selection.
                    var selectionFilter = ed.SelectImplied();
                    List<ObjectId> selectedItems = new List<ObjectId>();

                    if (isPoint)
                    {
                        if (selectionFilter.Status == PromptStatus.OK)
                        {
                            ObjectId[] selObjIds = selectionFilter.Value.GetObjectIds();

                            foreach (ObjectId id in selObjIds)
                            {
                                // Only preselected objects whose DXF class name matches CogoPoint
                                // are kept; anything else selected beforehand is dropped.
                                if (id.ObjectClass.DxfName == RXObject.GetClass(typeof(CogoPoint)).DxfName)
                                {
                                    selectedItems.Add(id);
                                }
                            }
                        }

                        // With no usable preselection, the user is prompted; the filter is an OR
                        // of DXF start names, so here COGO points and plain AutoCAD points are
                        // both accepted.
                        if (selectedItems.Count == 0)
                        {
                            filterList.Add(new TypedValue((int)DxfCode.Operator, "<OR"));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(CogoPoint)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(DBPoint)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Operator, "OR>"));

                            selectedItems = ed.GetEntities("\n" + Resources.Select_Points_to_export_, "\n" + Resources.Select_entities_to_remove_,filterList.ToArray());
                        }
                    }
                    else
                    {
                        if (selectionFilter.Status == PromptStatus.OK)
                        {
                            ObjectId[] selObjIds = selectionFilter.Value.GetObjectIds();

                            foreach (ObjectId id in selObjIds)
                            {
                                // Feature lines, lightweight polylines, 2D polylines and 3D
                                // polylines are kept from the preselection; the same four types
                                // form the OR filter of the prompt below.
                                if (id.ObjectClass.DxfName == RXObject.GetClass(typeof(FeatureLine)).DxfName ||
                                    id.ObjectClass.DxfName == RXObject.GetClass(typeof(Polyline)).DxfName ||
                                    id.ObjectClass.DxfName == RXObject.GetClass(typeof(Polyline2d)).DxfName ||
                                    id.ObjectClass.DxfName == RXObject.GetClass(typeof(Polyline3d)).DxfName)
                                {
                                    selectedItems.Add(id);
                                }
                            }
                        }

                        if (selectedItems.Count == 0)
                        {
                            filterList.Add(new TypedValue((int)DxfCode.Operator, "<OR"));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(FeatureLine)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(Polyline)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(Polyline2d)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(Polyline3d)).DxfName));
                            filterList.Add(new TypedValue((int)DxfCode.Operator, "OR>"));

                            selectedItems = ed.GetEntities("\n" + Resources.Select_Feature_Lines_Polylines_or_3D_Polylines_, "\n" + Resources.Select_entities_to_remove_, filterList.ToArray());
                        }
                    }

                    // Nothing to export: returning inside the using disposes the transaction
                    // without a commit.
                    if (selectedItems.Count == 0)
                    {
                        return;
                    }

                    // The export information is built from the chosen object ids, and its property
                    // set data is collected before the window opens so the window can show it.
                    SHPExportInformation shpExportInformation = new SHPExportInformation(isPoint) { ObjIdsToExport = selectedItems };

                    shpExportInformation.CollectPropertySetInformation();

                    if (isPoint)
                    {
                        var shpExportCogoPointWindow = new ExportSHPCogoPointWindow(shpExportInformation);
                        Application.ShowModalWindow(shpExportCogoPointWindow);

                        // A cancelled window ends the command with no export and no log written.
                        if (!shpExportCogoPointWindow.DialogResult.Value)
                        {
                            return;
                        }
                    }
                    else
                    {
                        var shpExportFeatureLineWindow = new ExportSHPFeatureLineWindow(shpExportInformation);
                        Application.ShowModalWindow(shpExportFeatureLineWindow);

                        if (!shpExportFeatureLineWindow.DialogResult.Value)
                        {
                            return;
                        }
                    }

                    // The export runs only after the user confirms the window's settings.
                    SHPExport.ExportObjIdsToSHP(isPoint, shpExportInformation);

                    if (isPoint)
                    {
                        Logger.WriteLog("EXPORT_Point");
                    }
                    else
                    {
                        Logger.WriteLog("EXPORT_FeatureLine");
                    }

                    tr.Commit();
                }
            }
            catch (System.Exception exception)
            {
                // A user-ended command is not logged as an error, but the point or feature line
                // log is still written.
                if (exception.Message != "UserEndedCommand")
                {
                    Logger.AddErrorMessage(@"Export Error", exception.Message);
                }

                if (isPoint)
                {
                    Logger.WriteLog("EXPORT_Point");
                }
                else
                {
                    Logger.WriteLog("EXPORT_FeatureLine");
                }
            }
        }

        [CommandMethod("TrimFeatureLines")]
        public void TrimFeatureLinesCommand()
        {
            SHPTrim.RunTrimCommand();
        }

        [CommandMethod("TrimFeaturesAtBoundary")]
        public void TrimFeaturesAtBoundaryCommand()
        {
            SHPTrim.RunBoundaryTrimCommand();
        }

        [CommandMethod("ImportSHPSurveyDatabase")]
        public void ImportSHPSurveyDatabaseCommand()
        {
            var surveyDatabase = new SHPImportSurveyDatabase();
            surveyDatabase.SHPImportSurveyDatabaseCommand();
        }

        [CommandMethod("XREFCopy")]
        public void XREFCopyCommand()
        {
            var xrefCopy = new XrefCopy();
            xrefCopy.XrefCopyCommand();
        }

        [CommandMethod("AeccShpImportAbout")]
        public void ShapeAboutBox()
        {
            AboutBox box = new AboutBox();

            // Shows the about box as a modal window with no owner given.
            Application.ShowModalWindow(null, box, true);
        }

        private static void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
        }

        private static void DocumentManager_DocumentToBeDeactivated(object sender, DocumentCollectionEventArgs e)
        {
        }

        /// <summary>
        /// Attaches this class's static handlers to a document: command start and end, object
        /// append, modify, erase and reappend, the start of a save, and the editor becoming idle.
        /// </summary>
        private static void InitializeNewDocument(Document doc)
        {
            doc.CommandWillStart += Document_CommandWillStart;

            doc.Database.ObjectAppended += Database_ObjectAppended;
            doc.Database.ObjectModified += Database_ObjectModified;
            doc.Database.ObjectErased += Database_ObjectErased;
            doc.Database.ObjectReappended += Database_ObjectReappended;
            doc.Database.BeginSave += Database_BeginSave;

            doc.Editor.EnteringQuiescentState += Editor_EnteringQuiescentState;

            doc.CommandEnded += Doc_CommandEnded;
        }

        private static void Document_CommandWillStart(object sender, CommandEventArgs e)
        {
        }

        private static void Database_ObjectAppended(object sender, ObjectEventArgs e)
        {
        }

        private static void Database_ObjectModified(object sender, ObjectEventArgs e)
        {
        }

        private static void Database_ObjectErased(object sender, ObjectErasedEventArgs e)
        {
        }

        private static void Database_ObjectReappended(object sender, ObjectEventArgs e)
        {
        }

        private static void Database_BeginSave(object sender, DatabaseIOEventArgs e)
        {
            try
            {
                // Files ending in ".sv$" are AutoCAD automatic saves, so only other saves set
                // IsCivil3DSaving; any exception while checking is swallowed so the save goes on.
                if (!e.FileName.EndsWith(".sv$"))
                {
                    IsCivil3DSaving = true;
                }
            }
            catch
            {

            }
        }

        private static void Editor_EnteringQuiescentState(object sender, EventArgs e)
        {
        }

        private static void Doc_CommandEnded(object sender, CommandEventArgs e)
        {
        }

        /// <summary>
        /// Static flag shared by every document in the session, set by Database_BeginSave for saves
        /// that are not automatic saves.
        /// </summary>
        public static bool IsCivil3DSaving { get; set; }

        /// <summary>
        /// Compares today with a fixed cutoff day and shows an expiry message once that day has
        /// been reached. Both values are midnight dates, so Days is a whole count: 1 the day
        /// before, 0 on the day and negative after it, and the message shows for 0 or less.
        /// </summary>
        public static void TimeBombCheck()
        {
            DateTime dramenexDate = new DateTime(2019, 9, 5);
            DateTime todaysDate = DateTime.Today;
            TimeSpan difference = dramenexDate - todaysDate;

            int bombCheck = difference.Days;
            if (bombCheck <= 0)
            {
                System.Windows.Forms.MessageBox.Show("The preview of Autodesk Civil 3D 2020 Shape Import Export Utilities has expired. Please uninstall it and install a new version when it becomes available. ", @"Expiration");
            }
        }
    }
}
