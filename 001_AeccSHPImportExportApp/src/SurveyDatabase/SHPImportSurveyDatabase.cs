/*
 * Imports the points and figures of a Civil 3D survey database project into the active drawing as
 * COGO points and feature lines, and records both sets under one new import event. The command
 * gets the survey application through COM and makes sure a project is open, offering a task dialog
 * to pick one. It then shows the settings window and runs the point pass followed by the figure
 * pass. Both passes read and update the static settings object, whose duplicate-ID counters carry
 * over from item to item and are saved once the transaction ends. A failure on a single point or
 * figure is written out as an error message, and the loop goes on with the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AECC.Interop.Survey;
using Survey = Autodesk.AECC.Interop.Survey;
using Civil = Autodesk.Civil.ApplicationServices;
using Autodesk.Windows;
using Autodesk.AutoCAD.Windows;
using Autodesk.AEC.Interop.AecUi;
using Autodesk.AEC.Interop.AecProperties;
using Autodesk.AEC.Interop.Aec;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.Aec.DatabaseServices;
using System.Linq;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Trim;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Palette;
using DataType = Autodesk.AEC.Interop.Aec.DataType;
using AeccSHPImportExportApp.Creators;
using OSGeo.FDO.Schema;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Utilities;
using civdt = Autodesk.AcMPolygonObj;

namespace AeccSHPImportExportApp.SurveyDatabase
{
    /// <summary>
    /// Holds the survey-database import command and the private helpers it drives; the helpers rely
    /// on the static settings being set by the command before they are called.
    /// </summary>
    public class SHPImportSurveyDatabase
    {
        /// <summary>
        /// Name of the property set that receives the non-null user-defined survey x-properties of
        /// each imported point.
        /// </summary>
        public const string SurveyXPropertiesPropSetName = "Survey X Properties";
        /// <summary>
        /// Settings for the import now running: created after a project is chosen, filled by the
        /// settings window, read and updated by every helper, then saved and cleared at the end of
        /// the command. The helpers read it without a null check, so they only work while the
        /// command has it set.
        /// </summary>
        private static SurveyDbImportSettings SurveyDbImportSttings { get; set; }

        /// <summary>
        /// Runs the whole import inside one transaction on the working database; errors caught
        /// inside are reported and the transaction is still committed, so objects created before a
        /// failure stay in the drawing.
        /// </summary>
        public void SHPImportSurveyDatabaseCommand()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AECC.Interop.UiSurvey.AeccSurveyApplication oAeccSurveyApp = null;
            AeccSurveyDatabase oAeccSurveyDB = null;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    if (oAeccSurveyApp == null)
                    {
                        // Creates the survey application COM object from its class id and
                        // initialises it with AutoCAD's COM application; its active document's
                        // database gives access to the survey projects.
                        var acType = System.Type.GetTypeFromCLSID(new Guid("E9390005-008B-4186-8DF9-3D5372B7DC57"));
                        oAeccSurveyApp = (Autodesk.AECC.Interop.UiSurvey.AeccSurveyApplication)Activator.CreateInstance(acType);
                        oAeccSurveyApp.Init((Autodesk.AutoCAD.Interop.AcadApplication)Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication);
                    }

                    Civil.CivilDocument civDoc = Civil.CivilApplication.ActiveDocument;
                    oAeccSurveyDB = (AeccSurveyDatabase)oAeccSurveyApp.ActiveDocument.Database;
                    AeccSurveyProject surveyProj = oAeccSurveyDB.CurrentProject;

                    // With no current project, a task dialog lists the projects, one button each,
                    // with button id equal to list index plus one and id 0 reserved for cancel.
                    // Example: with three projects the buttons are 1, 2, 3 and cancel 0; clicking
                    // 2 opens surveyProjects[1].
                    if (surveyProj == null)
                    {
                        TaskDialog pr_dialog = new TaskDialog()
                        {
                            Width = 200,
                            WindowTitle = Properties.Resources.Import_Civil3d_Survey_Database,
                            MainInstruction = Properties.Resources.No_Civil3d_Survey_Database,
                            UseCommandLinks = true,
                            MainIcon = TaskDialogIcon.TaskDialogIconWarning,
                            CanBeMinimized = false,
                            AllowDialogCancellation = false
                        };

                        var surveyProjects = oAeccSurveyDB.Projects;
                        // With no projects at all the dialog offers only the id 0 button, so any
                        // click ends the command.
                        if (surveyProjects.Count == 0)
                        {
                            pr_dialog.Buttons.Add(new TaskDialogButton(0, Properties.Resources.No_Local_Survey_Database));
                        }
                        else if (surveyProjects.Count == 1)
                        {
                            pr_dialog.Buttons.Add(new TaskDialogButton(1, surveyProjects[0].Name + string.Format(Properties.Resources.Open_database, surveyProjects[0].Path)));
                            pr_dialog.Buttons.Add(new TaskDialogButton(0, Properties.Resources.Cancel_Import));
                        }
                        else
                        {
                            int i = 1;
                            foreach (AeccSurveyProject pr in surveyProjects)
                            {
                                pr_dialog.Buttons.Add(new TaskDialogButton(i, pr.Name + string.Format(Properties.Resources.Open_database, pr.Path)));
                                i++;
                            }
                            pr_dialog.Buttons.Add(new TaskDialogButton(0, Properties.Resources.Cancel_Import));
                        }
                        // Set by the dialog callback: -1 when the id 0 button is clicked,
                        // otherwise the clicked project's button id.
                        int iToOpen = 0;
                        pr_dialog.Callback = (ActiveTaskDialog atd, TaskDialogCallbackArgs e, object sender) =>
                        {
                            if (e.Notification == TaskDialogNotification.ButtonClicked)
                            {
                                if (e.ButtonId == 0)
                                {
                                    iToOpen = -1;
                                }
                                else
                                {
                                    iToOpen = e.ButtonId;
                                }
                            }

                            return false;
                        };
                        // Show blocks until the dialog closes, so iToOpen holds the user's choice
                        // on the next line.
                        pr_dialog.Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);

                        if (iToOpen == -1)
                        {
                            // Nothing has been written to the drawing yet, so committing here only
                            // closes the transaction before leaving.
                            tr.Commit();
                            return;

                        }
                        else
                        {
                            // Turns the button id back into the project's zero-based index and
                            // opens that project so its points and figures can be read.
                            surveyProj = surveyProjects[iToOpen-1];
                            surveyProj.Open();
                        }
                    }

                    if (surveyProj == null)
                    { return; }

                    // A fresh settings object is made for each run and filled in by the modal
                    // window below.
                    SurveyDbImportSttings = new SurveyDbImportSettings();

                    SurveyDbImportSettingsWindow wind = new SurveyDbImportSettingsWindow(SurveyDbImportSttings);
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(wind);

                    // Closing the window without confirming ends the command before any objects
                    // are created.
                    if (!wind.DialogResult.Value)
                    {
                        return;
                    }

                    try
                    {
                        // One import event per run, named from the settings and added to the
                        // drawing's import events. The two SHPFile records below share it; both
                        // use the survey working folder as their path, since the data does not
                        // come from a shapefile.
                        var importEvent = new SHPImportEvent(SurveyDbImportSttings.DWGImportInformation.ImportEvents);
                        importEvent.ImportDate = System.DateTime.Now;
                        importEvent.ImportEventName = SurveyDbImportSttings.ImportEventName;
                        importEvent.NeedsRefreshing = false;
                        SurveyDbImportSttings.DWGImportInformation.ImportEvents.SHPImportEventsCollection.Add(importEvent);
                        SHPFile shpFile = new SHPFile(importEvent);
                        shpFile.ImportDate = importEvent.ImportDate;
                        shpFile.SHPFileDate = importEvent.ImportDate;
                        shpFile.NeedsRefreshing = false;
                        shpFile.SHPFileName = "Imported Survey Database Points";
                        shpFile.SHPPathAndFile = Civil.CivilApplication.SurveyProjects.WorkingFolder;
                        SHPFile shpFileLine = new SHPFile(importEvent);
                        shpFileLine.ImportDate = importEvent.ImportDate;
                        shpFileLine.SHPFileDate = importEvent.ImportDate;
                        shpFileLine.NeedsRefreshing = false;
                        shpFileLine.SHPFileName = "Imported Survey Database Lines";
                        shpFileLine.SHPPathAndFile = Civil.CivilApplication.SurveyProjects.WorkingFolder;
                        // Points are imported before figures; each pass tags the objects it
                        // creates with its own SHPFile and adds them to that file's palette data.
                        GetSurveyPointsToCogoPts(oAeccSurveyDB, civDoc, surveyProj, shpFile);
                        GetSurveyFiguresToFeatureLines(oAeccSurveyDB, surveyProj, SurveyDbImportSttings.GetsurveyImportMappngs(), shpFileLine);
                        // Only a file that received objects is attached to the event and has its
                        // contents appended to the drawing-level info for this document. For
                        // example, a project with points but no figures leaves the event with just
                        // the points file.
                        SHPDwgInfo dwgSHPDwgInfo = SHPDwgInfo.GetInstance(doc.Name);
                        if(shpFile.SHPPoints.Points.Count>0)
                        {
                            importEvent.SSHPFiles.Add(shpFile);
                            dwgSHPDwgInfo.SHPPoints.Points.AddRange(shpFile.SHPPoints.Points);
                        }
                        if(shpFileLine.SHPFeatureLines.SHPFeatureLinesCollection.Count()>0)
                        {
                            importEvent.SSHPFiles.Add(shpFileLine);
                            dwgSHPDwgInfo.SHPFeatureLines.SHPFeatureLinesCollection.AddRange(shpFileLine.SHPFeatureLines.SHPFeatureLinesCollection);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reported and not rethrown, so the transaction below is still committed.
                        C3DRUtilities.WriteErrorMessage("SHPmportSurveyDatabaseCommand", ex.Message);
                    }

                }
                catch (Exception ex)
                {
                    C3DRUtilities.WriteErrorMessage("SHPmportSurveyDatabaseCommand", ex.Message);
                }

                tr.Commit();
            }
            // Saves the duplicate-ID settings, including the number and name counters advanced
            // during the import, so a later run continues from where this one stopped.
            SurveyDbImportSttings?.DupIdResolutionSettings.SaveSettings();
            SurveyDbImportSttings = null;
        }

        /// <summary>
        /// Reads every point number of the project and imports each one in turn, sharing a single
        /// list of point names that grows as new points are named.
        /// </summary>
        private static void GetSurveyPointsToCogoPts(AeccSurveyDatabase oAeccSurveyDB, Civil.CivilDocument civDoc, AeccSurveyProject surveyProj, SHPFile shpFile)
        {
            int[] surveyPointNos = surveyProj.GetPointNumbers() as int[];
            // Snapshot of the point names already in the drawing; ProcessPointToDrawing adds each
            // new name so later points are checked against it as well.
            List<string> ptNames = civDoc.GetPointNames();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("\n" + Properties.Resources.Importing_ + surveyPointNos.Count().ToString() + Properties.Resources._Points);

            // Lets the window process pending messages so the command-line message appears before
            // the long loop starts.
            System.Windows.Forms.Application.DoEvents();

            List<PointGroupLandXML> ptGroupLandXMLs = civDoc.GetPointGroupLandXMLCriteria();

            foreach (int num in surveyPointNos)
            {
                ProcessPointToDrawing(oAeccSurveyDB, civDoc, surveyProj, ptNames, ptGroupLandXMLs, num, shpFile);
            }
        }

        /// <summary>
        /// Creates one COGO point from one survey point: it places the point at the survey point's
        /// drawing coordinate, resolves its number and name against the drawing, copies the
        /// description and x-properties, and tags the point with the import's file data.
        /// </summary>
        private static void ProcessPointToDrawing(AeccSurveyDatabase oAeccSurveyDB, Civil.CivilDocument civDoc, AeccSurveyProject surveyProj, List<string> ptNames, List<PointGroupLandXML> ptGroupLandXMLs, int num, SHPFile shpFile)

        {
            // The name counters are copied into locals, passed by ref to CheckNameAndIncrement and
            // written back afterwards, so each point continues the numbering left by the previous
            // one.
            int from = SurveyDbImportSttings.DupIdResolutionSettings.PointNameOffsetFrom;
            int sequence = SurveyDbImportSttings.DupIdResolutionSettings.PointNameSequenceFrom;

            try
            {
                var srvyPt = surveyProj.GetPointByNumber(num);
                // The survey point's coordinate is converted into drawing coordinates against the
                // survey database; the array holds x, y and z in that order.
                double[] coords = srvyPt.CalculateDrawingCoordinate((Autodesk.AutoCAD.Interop.Common.AcadDatabase)oAeccSurveyDB) as double[];
                ObjectId newPtId = civDoc.CogoPoints.Add(new Point3d(coords[0], coords[1], coords[2]), true);
                CogoPoint newSrvyPoint = newPtId.GetObject(OpenMode.ForWrite, false, true) as CogoPoint;
                newSrvyPoint.RawDescription = srvyPt.Description;
                // Keep the survey number when it is free. Otherwise step according to the chosen
                // option until the number is unused. The number the new point was given on
                // creation counts as free.
                if (newSrvyPoint.PointNumber == (uint)srvyPt.Number || !civDoc.CogoPoints.Contains((uint)srvyPt.Number))
                {
                    newSrvyPoint.PointNumber = (uint)srvyPt.Number;
                }
                else
                {
                    // Example, survey number 10 already taken: "Use next number" tries 11, 12 and
                    // so on; "Add an offset" with offset 1000 tries 1010, then 1011 and so on;
                    // "Sequence from" with start 500 jumps to 500 first, then steps 501, 502 and
                    // so on. The loop also stops on the number the new point already holds.
                    int stepNumber = srvyPt.Number;
                    bool first = true;

                    while (newSrvyPoint.PointNumber != (uint)stepNumber && civDoc.CogoPoints.Contains((uint)stepNumber))
                    {
                        switch (SurveyDbImportSttings.DupIdResolutionSettings.PointNumberOption)
                        {
                            case "Use next number":
                                stepNumber++;
                                break;
                            case "Add an offset":
                                if (first)
                                {
                                    stepNumber += SurveyDbImportSttings.DupIdResolutionSettings.PointNumberOffsetFrom;
                                    first = false;
                                }
                                else
                                {
                                    stepNumber++;
                                }
                                break;
                            case "Sequence from":
                                if (first)
                                {
                                    stepNumber = SurveyDbImportSttings.DupIdResolutionSettings.PointNumberSequenceFrom;
                                    first = false;
                                    break;
                                }
                                else
                                {
                                    stepNumber++;
                                    // Advancing the stored start on each further collision makes
                                    // the next point that needs a sequence number begin past the
                                    // numbers this one tried.
                                    SurveyDbImportSttings.DupIdResolutionSettings.PointNumberSequenceFrom += 1;
                                    break;
                                }
                        }
                    }
                    newSrvyPoint.PointNumber = (uint)stepNumber;
                }
                // The name is checked against existing and earlier-assigned names using the chosen
                // option; the ref counters come back advanced when an offset or sequence was used.
                newSrvyPoint.PointName = srvyPt.Name.CheckNameAndIncrement(ptNames
                    , SurveyDbImportSttings.DupIdResolutionSettings.PointNameOption
                    , ref from
                    , ref sequence
                    );
                SurveyDbImportSttings.DupIdResolutionSettings.PointNameOffsetFrom = from;
                SurveyDbImportSttings.DupIdResolutionSettings.PointNameSequenceFrom = sequence;
                // Empty names are not added, so they never count as taken for later points.
                if (!string.IsNullOrEmpty(newSrvyPoint.PointName))
                {
                    ptNames.Add(newSrvyPoint.PointName);
                }
                // Description keys are applied after the raw description is set, since they work
                // from that description.
                newSrvyPoint.ApplyDescriptionKeys();

                var shpAttributes = new List<SHPAttribute>();

                // Each LandXML x-property with a value goes into the point's user-defined property
                // of the same name; properties with no matching UDP are not set here but still
                // reach the LandXML property set below.
                foreach (AeccSurveyXProperty xProp in srvyPt.LandXMLXPropertiesRoot.GetItems())
                {
                    if (xProp.Value != null)
                    {
                        foreach (UDP udp in civDoc.PointUDPs)
                        {
                            if (udp.Name == xProp.Name)
                            {
                                newSrvyPoint.SetUDPValueExt(udp, (object)xProp.Value);
                            }
                        }
                    }
                }

                // User-defined x-properties are copied into same-named UDPs and also collected as
                // attributes, with each data type inferred from the value, for the survey
                // x-properties set.
                foreach (AeccSurveyXProperty usrProp in srvyPt.UserDefinedXProperties)
                {
                    if (usrProp.Value != null)
                    {
                        foreach (UDP udp in civDoc.PointUDPs)
                        {
                            if (udp.Name == usrProp.Name)
                            {
                                newSrvyPoint.SetUDPValueExt(udp, (object)usrProp.Value);
                            }
                        }
                        SHPAttribute shpAttribute = new SHPAttribute()
                        {
                            AttributeName = usrProp.Name,
                            AttributeValue = usrProp.Value,
                            DataType = SHPAttribute.GetDataTypeByObjectValue(usrProp.Value)
                        };
                        shpAttributes.Add(shpAttribute);

                    }

                }

                // The property set is only written when at least one user-defined property had a
                // value.
                if (shpAttributes.Count > 0)
                {
                    PropertySetTools.SetProperties(newSrvyPoint, shpAttributes, SurveyXPropertiesPropSetName, null, DataSetObjType.CogoPoint, false);
                }
                AssignPropertySetData(srvyPt.LandXMLXPropertiesRoot, newSrvyPoint);
                // Records the file name, date, path and import event name on the point, so it can
                // be traced back to this import.
                PropertySetTools.SetSHPFileProperties(newSrvyPoint.ObjectId, shpFile.SHPFileName, shpFile.SHPFileDate, DataSetObjType.CogoPoint, shpFile.SHPPathAndFile, shpFile.ParentImportEvent.ImportEventName);
                CreatorsBase.WriteFileName(newSrvyPoint, shpFile.SHPFileName);
                shpFile.AddPointToPaletteData(DataSetObjType.CogoPoint, ref newPtId);
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("SHPmportSurveyDatabaseCommand", ex.Message);
            }
        }

        /// <summary>
        /// Turns every LandXML x-property of a point or figure, null values included, into an
        /// attribute and writes them as one property set on the given object; nothing is written
        /// when there are no items.
        /// </summary>
        private static void AssignPropertySetData(Autodesk.AECC.Interop.Survey.AeccSurveyLandXMLXPropertiesRoot landXMLXPropertiesRoot, DBObject dbObj)
        {
            List<SHPAttribute> shpAttributes = new List<SHPAttribute>();
            foreach (AeccSurveyXProperty xProp in landXMLXPropertiesRoot.GetItems())
            {
                SHPAttribute shpAttribute = new SHPAttribute()
                {
                    AttributeName = xProp.Name,
                    AttributeValue = xProp.Value,
                    DataType = SHPAttribute.GetDataTypeByObjectValue(xProp.Value)
                };
                shpAttributes.Add(shpAttribute);
            }
            if (shpAttributes.Count > 0)
            {
                PropertySetTools.SetProperties(dbObj, shpAttributes, Properties.Resources.Land_XML_X_Properties, null, DataSetObjType.CogoPoint, false);
            }

        }

        /// <summary>
        /// Converts each survey figure into a feature line. The figure is added to the drawing and
        /// its point data saved; a flattened copy of its curve is placed in model space and a
        /// feature line is built from that curve. The curve and figure are then erased, and the
        /// feature line receives the figure's display properties, the mapped style and layer, and
        /// the saved point data.
        /// </summary>
        private static void GetSurveyFiguresToFeatureLines(AeccSurveyDatabase oAeccSurveyDB, AeccSurveyProject surveyProj, SurveyImportMappings surveyImportMappngs, SHPFile shpFile)
        {
            Civil.CivilDocument civDoc = Civil.CivilApplication.ActiveDocument;
            List<string> ftrLnNames = civDoc.GetFeatureLineNames();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + Properties.Resources.Importing_ + surveyProj.Figures.Count.ToString() + Properties.Resources._Survey_Figures);
            System.Windows.Forms.Application.DoEvents();
            List<ObjectId> siteObjIds = civDoc.GetSites().Select(x => x.SiteObjId).ToList();

            int from = SurveyDbImportSttings.DupIdResolutionSettings.FeatureLineNameOffsetFrom;
            int sequence = SurveyDbImportSttings.DupIdResolutionSettings.FeatureLineNameSequenceFrom;
            foreach (AeccSurveyFigure srFig in surveyProj.Figures)
            {
                try
                {
                    // AddToDrawing returns the native object pointer of the new figure, which is
                    // wrapped as an ObjectId to open the .NET SurveyFigure.
                    System.IntPtr featureLineId = (System.IntPtr)srFig.AddToDrawing((Autodesk.AutoCAD.Interop.Common.AcadDatabase)oAeccSurveyDB);
                    ObjectId objId = new ObjectId(featureLineId);
                    SurveyFigure newSrvyFig = objId.GetObject(OpenMode.ForWrite, false, true) as SurveyFigure;


                    // Read before the figure is flattened and reassigned to the feature line near
                    // the end of this loop.
                    List<FeatureLinePointData> featLinePntData = newSrvyFig.GetFeatureLinePointData();
                    newSrvyFig.FlattenPointData(true);
                    Curve crv = newSrvyFig.GetFlatCurve();

                    ObjectId brObjId;
                    Database db = HostApplicationServices.WorkingDatabase;
                    // The curve is committed in its own transaction so it is a database-resident
                    // entity with an ObjectId before FeatureLine.Create uses it.
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                        BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false, true) as BlockTableRecord;
                        brObjId = modelSpace.AppendEntity(crv);
                        tr.AddNewlyCreatedDBObject(crv, true);
                        tr.Commit();
                    }
                    // Feature line names are resolved like point names, and each chosen name is
                    // added to the list so later figures avoid it.
                    string pipeNetworkFeatureLineName = newSrvyFig.Name.CheckNameAndIncrement(ftrLnNames
                        , SurveyDbImportSttings.DupIdResolutionSettings.FeatureLineNameOption
                        , ref from
                        , ref sequence
                        );
                    ftrLnNames.Add(pipeNetworkFeatureLineName);
                    string layer = surveyImportMappngs.GetLayer(srFig.Layer);
                    ObjectId fLSiteId;
                    ObjectId styleId;
                    // The mappings turn the figure's style and site into a feature-line style and
                    // a target site; a null site gives a siteless feature line, otherwise the line
                    // is created in that site. After the append, crv.ObjectId is the same as
                    // brObjId.
                    surveyImportMappngs.GetStyleAndSite(srFig.Style, newSrvyFig.SiteId, out styleId, out fLSiteId);
                    ObjectId fLObjId;
                    if(fLSiteId.IsNull)
                    {
                         fLObjId = FeatureLine.Create(pipeNetworkFeatureLineName, brObjId);
                    }
                    else
                    {
                        if (!siteObjIds.Contains(fLSiteId))
                        {
                            siteObjIds.Add(fLSiteId);
                        }
                        fLObjId = FeatureLine.Create(pipeNetworkFeatureLineName, crv.ObjectId, fLSiteId);
                    }
                    // The curve (the model-space entity brObjId) and the survey figure are erased
                    // once the feature line exists. Their properties are still read below from the
                    // erased in-memory object.
                    crv.Erase();
                    newSrvyFig.Erase();
                    FeatureLine featLn = fLObjId.GetObject(OpenMode.ForWrite, false, true) as FeatureLine;
                    featLn.Description = newSrvyFig.Description;
                    featLn.Color = newSrvyFig.Color;
                    featLn.ColorIndex = newSrvyFig.ColorIndex;
                    featLn.Linetype = newSrvyFig.Linetype;
                    featLn.LinetypeScale = newSrvyFig.LinetypeScale;
                    featLn.LineWeight = newSrvyFig.LineWeight;
                    featLn.Material = newSrvyFig.Material;
                    featLn.StyleId = styleId;
                    try
                    {
                        // The plot style name is copied only when PSTYLEMODE is 0, the named plot
                        // style mode; any exception here is ignored so the remaining properties
                        // are still copied.
                        if(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PSTYLEMODE").ToString().Equals("0"))
                        {
                            featLn.PlotStyleName = newSrvyFig.PlotStyleName;
                        }

                    }
                    catch (System.Exception)
                    {
                    }
                    featLn.Transparency = newSrvyFig.Transparency;
                    // The layer name from the mappings is looked up in the drawing to get its
                    // layer id.
                    featLn.LayerId = db.GetLayerObjId(layer);
                    // Reapplies the point data captured before flattening.
                    featLn.AssignFeatureLinePointData(featLinePntData);
                    AssignPropertySetData(srFig.LandXMLXPropertiesRoot, featLn);
                    // The survey figure information property set is written only when the mappings
                    // ask for it.
                    if(surveyImportMappngs.AssignFeatureLinePropertySet)
                    {
                        List<SHPAttribute> surveyFigAttr = GetSurveyFigureAttributes(surveyProj, srFig, newSrvyFig);
                        PropertySetTools.SetProperties(featLn, surveyFigAttr, Properties.Resources.Survey_Figure_Information, null, DataSetObjType.FeatureLine, false);
                    }
                    PropertySetTools.SetSHPFileProperties(featLn.ObjectId, shpFile.SHPFileName, shpFile.SHPFileDate, DataSetObjType.FeatureLine, shpFile.SHPPathAndFile, shpFile.ParentImportEvent.ImportEventName);
                    CreatorsBase.WriteFileName(featLn, shpFile.SHPFileName);
                    shpFile.AddFeatureLineToPaletteData(DataSetObjType.FeatureLine, ref fLObjId);
                }
                catch (Exception ex)
                {
                    C3DRUtilities.WriteErrorMessage("SHPmportSurveyDatabaseCommand", ex.Message);
                }
            }
            // The name counters are written back once after all figures, so the next run continues
            // from them.
            SurveyDbImportSttings.DupIdResolutionSettings.FeatureLineNameOffsetFrom = from;
            SurveyDbImportSttings.DupIdResolutionSettings.FeatureLineNameSequenceFrom = sequence;
            return;
        }

        /// <summary>
        /// Erases sites that exist in the drawing but are not in the given list, keeping any that
        /// still own alignments or parcels; a failure is reported with the last site name that was
        /// read.
        /// </summary>
        private static void CleanUpUnNeededSites(Civil.CivilDocument civDoc, List<ObjectId> existingSiteObjIds)
        {
            List<ObjectId> siteObjNotExistingIds = civDoc.GetSites().Select(x => x.SiteObjId).ToList().Where(s => !existingSiteObjIds.Contains(s)).ToList();
            string Name = "";
            foreach (ObjectId siteId in siteObjNotExistingIds)
            {
                try
                {
                    Site stCE = siteId.GetObject(OpenMode.ForWrite) as Site;
                    Name = stCE.Name;
                    if (stCE.GetAlignmentIds().Count == 0 && stCE.GetParcelIds().Count == 0)
                    {
                        stCE.Erase();
                    }
                }
                catch (Exception)
                {
                    C3DRUtilities.WriteErrorMessage("SHPmportSurveyDatabaseCommand", Name);
                }
            }
        }

        /// <summary>
        /// Builds the six attributes of the survey figure information property set. Name, style,
        /// breakline and lot line flags come from the COM figure and the description from the .NET
        /// figure; the network name is looked up only when NetworkId is above 0, otherwise it stays
        /// empty.
        /// </summary>
        private static List<SHPAttribute> GetSurveyFigureAttributes(AeccSurveyProject survProj, AeccSurveyFigure survFigCOM, SurveyFigure survFigNET)
        {
            List<SHPAttribute> attrs = new List<SHPAttribute>();
            string strNTWK = "";
            if (survFigCOM.NetworkId > 0)
            {
                strNTWK = survProj.Networks[survFigCOM.NetworkId].Name;
            }
                attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Survey_Figure_Name, AttributeValue = survFigCOM.Name, PropType = typeof(string), DataType = OSGeo.FDO.Schema.DataType.DataType_String });
            attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Survey_Figure_Style, AttributeValue = survFigCOM.Style, PropType = typeof(string), DataType = OSGeo.FDO.Schema.DataType.DataType_String });
            attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Description, AttributeValue = survFigNET.Description, PropType = typeof(string), DataType = OSGeo.FDO.Schema.DataType.DataType_String });
            attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Breakline, AttributeValue = survFigCOM.IsBreakline, PropType = typeof(bool), DataType = OSGeo.FDO.Schema.DataType.DataType_Boolean });
            attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Lot_Line, AttributeValue = survFigCOM.IsLotLine, PropType = typeof(bool), DataType = OSGeo.FDO.Schema.DataType.DataType_Boolean });
            attrs.Add(new SHPAttribute() { AttributeName = Properties.Resources.Network, AttributeValue = strNTWK, PropType = typeof(string), DataType = OSGeo.FDO.Schema.DataType.DataType_String });

            return attrs;
        }
    }
}
