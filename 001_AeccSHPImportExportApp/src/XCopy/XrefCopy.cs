/*
 * Copies objects picked inside attached external references into the active drawing as new,
 * independent host objects. The command prompts for objects in xrefs and hands each picked id to a
 * per-object copier that branches on the object's class. Cogo points and feature lines are rebuilt
 * through the Civil 3D API. Plain points, lightweight polylines and 3D polylines are rebuilt from
 * their geometry. Each path resolves the xref-prefixed layer name to its root, ensures a matching
 * host layer, and carries over styles, display properties, user-defined point properties and
 * property set data where they apply; selection highlighting is cleared at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;

using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.PropertySets;

using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;
using RXObject = Autodesk.AutoCAD.Runtime.RXObject;

namespace AeccSHPImportExportApp.XCopy
{
    /// <summary>
    /// Holds only static helpers besides the command entry point and keeps no fields, so every call
    /// works from the active document and the ids it is given.
    /// </summary>
    public class XrefCopy
    {
        /// <summary>
        /// Command entry point. One transaction on the active document stays open across every
        /// per-object copy and is committed only after highlighting is cleared. Any exception is
        /// reported through the error writer instead of being thrown back to the caller.
        /// </summary>
        public void XrefCopyCommand()
        {
            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Editor ed = acDoc.Editor;


                using (Transaction tr = acDoc.TransactionManager.StartTransaction())
                {
                    Dictionary<ObjectId, ObjectId[]> xrefContainers;
                    List<FullSubentityPath> paths;
                    // Fills a map from each picked object id to an id array, plus the subentity
                    // paths used for highlighting. The map is only walked when the prompt returns
                    // true, and each value array is passed on unchanged.
                    if (ed.GetObjectsInXREFS("\n" + Properties.Resources.Select_objects_in_xref_to_copy_, out xrefContainers, out paths))
                    {
                        if (xrefContainers.Count > 0)
                        {
                            foreach (KeyValuePair<ObjectId, ObjectId[]> kvp in xrefContainers)
                            {
                                CopyObjectFromXref(kvp.Key, kvp.Value);
                            }
                        }
                    }
                    // Runs whether or not the selection succeeded, so it relies on paths having
                    // been assigned a list in both cases.
                    UnhighlightSubEntities(paths);

                    tr.Commit();

                }
            }
            catch (Exception ex)
            {
                Utilities.C3DRUtilities.WriteErrorMessage("XREFCopy", ex.Message);
            }
        }

        /// <summary>
        /// Copies one xref object into the host. The object's class chooses the path: cogo points
        /// and feature lines go to their dedicated builders, survey figures are refused with a
        /// message, and point, 3D vertex, lightweight polyline and 3D polyline objects are rebuilt
        /// here; anything else only prints a message. Exceptions are reported rather than thrown,
        /// so one failing object does not stop the caller's loop over the remaining objects.
        /// </summary>
        public static void CopyObjectFromXref(ObjectId objId, ObjectId[] xrefContainers)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            Database dbHost = acDoc.Database;
            // The source database comes from the id itself, because the picked object belongs to
            // the xref drawing and not to the host.
            Database dbXref = objId.Database;
            // Set inside the xref transaction and read later in the host transaction to place the
            // new entity.
            string layerName = "";

            Entity entity = null;
            Entity sourceEntity = null;

            try
            {
                // The DXF name is upper-cased before comparing, so differences in letter case do
                // not change the branch taken.
                if (objId.ObjectClass.DxfName.ToUpper() == "AECC_COGO_POINT")
                {
                    CreateCogoPoint(objId, dbXref, dbHost);
                }
                else if (objId.ObjectClass.DxfName.ToUpper() == "AECC_FEATURE_LINE")
                {
                    CreateFeatureLine(objId, dbXref, dbHost);
                }
                else if (objId.ObjectClass.DxfName.ToUpper() == "AECC_SVFIGURE")
                {
                    ed.WriteMessage("\nCannot XRef Copy Survey Figures. Insert them from the Survey Database.");
                    return;
                }
                else if (objId.ObjectClass == RXObject.GetClass(typeof(DBPoint))
                        || objId.ObjectClass == RXObject.GetClass(typeof(PolylineVertex3d))
                        || objId.ObjectClass == RXObject.GetClass(typeof(Polyline))
                        || objId.ObjectClass == RXObject.GetClass(typeof(Polyline3d))
                        )
                {
                    // Geometry is read inside a transaction on the xref database, and the new
                    // entity is built in memory; it is only added to the host in a second
                    // transaction below.
                    using (Transaction tr = dbXref.TransactionManager.StartTransaction())
                    {
                        DBObject obj = tr.GetObject(objId, OpenMode.ForRead);
                        // A picked vertex is replaced by its owning polyline, so the whole
                        // polyline is copied. Because objId is reassigned, the switch below and
                        // the property-set choice further down see the owner's class.
                        if ((obj is PolylineVertex3d) || (obj is Vertex2d))
                        {
                            objId = obj.OwnerId;
                            obj = tr.GetObject(objId, OpenMode.ForRead);
                        }
                        sourceEntity = obj as Entity;
                        // Anything that does not open as an entity ends the copy without a
                        // message.
                        if (sourceEntity == null) return;
                        LayerTableRecord ltr = tr.GetObject(sourceEntity.LayerId, OpenMode.ForRead) as LayerTableRecord;
                        layerName = ltr.Name.GetXREFLayerNameRoot();
                        // Chooses by DXF name: POINT for a point, LWPOLYLINE for a lightweight
                        // polyline, and POLYLINE for a 3D polyline, including the owner of a
                        // picked 3D vertex.
                        switch (objId.ObjectClass.DxfName)
                        {
                            case "POINT":
                                entity = new DBPoint(((DBPoint)sourceEntity).Position);
                                break;
                            case "LWPOLYLINE":
                                Polyline poly = ((Polyline)sourceEntity);
                                // Each vertex keeps its 2D position, bulge and start and end
                                // widths, so arc segments and tapered widths carry over. Inserting
                                // at index i keeps the original vertex order.
                                Polyline newPoly = new Polyline(poly.NumberOfVertices);
                                for (int i = 0; i < poly.NumberOfVertices; i++)
                                {
                                    newPoly.AddVertexAt(i, poly.GetPoint2dAt(i), poly.GetBulgeAt(i), poly.GetStartWidthAt(i), poly.GetEndWidthAt(i));
                                }
                                newPoly.Closed = poly.Closed;
                                entity = newPoly;
                                break;
                            case "POLYLINE":
                                Polyline3d pol = ((Polyline3d)sourceEntity);
                                Point3dCollection pcol = new Point3dCollection();
                                // Enumerating a 3D polyline yields vertex ids. Each vertex is
                                // opened to read its position, and the copy keeps the source's
                                // poly type and closed flag.
                                foreach (ObjectId vId in pol)
                                {
                                    PolylineVertex3d v = (PolylineVertex3d)tr.GetObject(vId, OpenMode.ForRead);
                                    pcol.Add(v.Position);
                                }
                                entity = new Polyline3d(pol.PolyType, pcol, pol.Closed);
                                break;
                            default:
                                // Reached for any DXF name other than the three above. The method
                                // returns before the host transaction, so nothing is added.
                                ed.WriteMessage("\nXRefCopy only works with Points and Featurelines.");
                                return;
                        };
                        // Called before the xref transaction commits, so the host layer is checked
                        // before the new entity is placed on it.
                        dbHost.CheckXREFLayer(layerName, ltr.ObjectId, dbXref);
                        tr.Commit();
                    }
                    if (entity != null)
                    {
                        using (Transaction tr0 = dbHost.TransactionManager.StartTransaction())
                        {
                            LayerTable lt = (LayerTable)tr0.GetObject(dbHost.LayerTableId, OpenMode.ForRead);
                            // If the root-named layer is still missing from the host, the new
                            // entity keeps the layer it was created with.
                            if (lt.Has(layerName))
                            {
                                entity.LayerId = lt[layerName];
                            }
                            // Appends to the current space, which is model space or the active
                            // layout, rather than always model space. If that space cannot be read
                            // as a block table record, the entity was never added to a database
                            // and is disposed here.
                            BlockTableRecord btr = tr0.GetObject(dbHost.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                            if (btr == null)
                            {
                                entity.Dispose();
                                return;
                            }
                            btr.AppendEntity(entity);
                            tr0.AddNewlyCreatedDBObject(entity, true);
                            // Plain points get the cogo-point property-set mapping, and every
                            // polyline gets the feature-line mapping. When a vertex was picked,
                            // objId is already the owner's id at this point.
                            if (objId.ObjectClass == RXObject.GetClass(typeof(DBPoint)))
                            {
                                TransferPropertySetData(entity, sourceEntity, DataSetObjType.CogoPoint);
                            }
                            else
                            {
                                TransferPropertySetData(entity, sourceEntity, DataSetObjType.FeatureLine);
                            }
                            tr0.Commit();
                        }
                    }
                }
                else
                {
                    ed.WriteMessage("\nXRefCopy only works with Points and Featurelines.");
                }
            }
            catch (Exception ex)
            {
                Utilities.C3DRUtilities.WriteErrorMessage("CopyObjectFromXref", ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds a feature line in the host. Its base curve is appended to the xref model space,
        /// wblock-cloned into host model space and turned into a new feature line, and both helper
        /// curves are then erased. After that the name, site, display properties, style, layer and
        /// property sets are carried over. The open-close transaction on the xref spans the whole
        /// method and commits last.
        /// </summary>
        private static void CreateFeatureLine(ObjectId objId, Database dbXref, Database dbHost)
        {
            using (OpenCloseTransaction otr = dbXref.TransactionManager.StartOpenCloseTransaction())
            {
                // The two flags mean erased objects are not opened and a locked xref layer does
                // not block the read.
                FeatureLine fLine = otr.GetObject(objId, OpenMode.ForRead, false, true) as FeatureLine;
                ObjectId fLineId = ObjectId.Null;
                ObjectId siteId = ObjectId.Null;

                CivilDocument civDocHost = CivilApplication.ActiveDocument;
                CivilDocument civDocXref = CivilDocument.GetCivilDocument(dbXref);

                LayerTableRecord ltr = fLine.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                string layerName = ltr.Name.GetXREFLayerNameRoot();
                // The host layer for the root name is ensured before any geometry is cloned.
                dbHost.CheckXREFLayer(layerName, ltr.ObjectId, dbXref);
                ObjectId styleHostId = ObjectId.Null;
                ObjectId newFLId;
                using (Transaction tr = dbHost.TransactionManager.StartTransaction())
                {
                    //create Site
                    if (fLine.SiteId != ObjectId.Null)
                    {
                        // Sites are matched by name in the host, and a site is created only when
                        // none with that name exists, so repeated copies from one xref site share
                        // a single host site.
                        Site site = fLine.SiteId.GetObject(OpenMode.ForRead) as Site;
                        siteId = civDocHost.GetSiteObjId(site.Name);
                        if (siteId == ObjectId.Null)
                            //Site with the same name does not exist
                            siteId = Site.Create(civDocHost, site.Name);
                    }

                    // The curve from BaseCurve is appended to the xref model space so it gets an
                    // id that WblockCloneObjects can clone.
                    Curve crv = fLine.BaseCurve;
                    ObjectIdCollection pIDs = new ObjectIdCollection();
                    BlockTable bt = tr.GetObject(dbHost.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    BlockTable xbt = otr.GetObject(dbXref.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord xbtr = otr.GetObject(xbt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    fLineId = xbtr.AppendEntity(crv);
                    otr.AddNewlyCreatedDBObject(crv, true);
                    pIDs.Add(crv.ObjectId);
                    // Downgraded to read before cloning, then upgraded again below so it can be
                    // erased once the clone exists, leaving no helper curve in the xref.
                    crv.DowngradeOpen();

                    IdMapping m_idMap = new IdMapping();

                    // DuplicateRecordCloning.Ignore keeps any host symbol records that share a
                    // name with the source. The id map then pairs the temporary xref curve id with
                    // its host clone.
                    dbXref.WblockCloneObjects(pIDs, btr.ObjectId, m_idMap, DuplicateRecordCloning.Ignore, false);
                    IdPair cpr = m_idMap[fLineId];
                    newFLId = cpr.Value;
                    string styleNameOld = fLine.StyleName;
                    // Holds the xref feature line's style id, which is later opened through an
                    // xref transaction to copy the style by name.
                    styleHostId = fLine.StyleId;

                    crv.UpgradeOpen();
                    crv.Erase();

                    tr.Commit();
                }
                //Create feature line

                Entity entity = newFLId.GetObject(OpenMode.ForWrite, false, true) as Entity;
                // The cloned curve is only the input for FeatureLine.Create and is erased right
                // after, so its layer here does not matter.
                entity.Layer = "0";
                //Get name of the new feature line
                List<string> fLNames = civDocHost.GetFeatureLineNames();
                string newFLname = fLine.Name;
                // Builds a unique host name by suffixing a counter. For example, if "Ridge" and
                // "Ridge (1)" already exist, the loop tries "Ridge (1)" and then settles on "Ridge
                // (2)".
                if (fLNames.Contains(fLine.Name))
                {
                    int i = 0;
                    do
                    {
                        i++;
                        newFLname = string.Format("{0} ({1})", fLine.Name, i);
                    }
                    while (fLNames.Contains(newFLname));
                }
                ObjectId newFLine = ObjectId.Null;
                // Without a site the feature line is created siteless. With a site, an empty
                // source name passes null, and otherwise the unique name built above is used.
                if (siteId == ObjectId.Null)
                {
                    //No site selected
                    newFLine = FeatureLine.Create(newFLname, entity.ObjectId);
                }
                else
                {
                    if (String.IsNullOrEmpty(fLine.Name))
                    {
                        newFLine = FeatureLine.Create(null, entity.ObjectId, siteId);
                    }
                    else
                    {
                        newFLine = FeatureLine.Create(newFLname, entity.ObjectId, siteId);
                    }
                }
                // The cloned helper curve is erased as soon as the feature line exists.
                entity.Erase();
                FeatureLine copiedFLine = newFLine.GetObject(OpenMode.ForWrite, false, true) as FeatureLine;
                copiedFLine.Description = fLine.Description;
                copiedFLine.Color = fLine.Color;
                copiedFLine.ColorIndex = fLine.ColorIndex;
                copiedFLine.Linetype = fLine.Linetype;
                copiedFLine.LinetypeScale = fLine.LinetypeScale;
                copiedFLine.LineWeight = fLine.LineWeight;
                copiedFLine.Material = fLine.Material;
                //
                if (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PSTYLEMODE").ToString().Equals("0"))
                {
                    // if PSTYLEMODE is 0 then set the name of the plot style
                    try
                    {
                        copiedFLine.PlotStyleName = fLine.PlotStyleName;
                    }
                    catch (Exception Exc)
                    {
                    }
                }
                //
                //To Fix Color/style error
                Document activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // Copies the style by name. If the host lacks a style with the xref style's name,
                // an empty style of that name is added, and its component layers and model and
                // plan linetypes are filled in from the xref style, creating root-named host
                // layers and linetypes as needed. Any exception skips the rest of this step and
                // leaves the style the feature line was created with.
                try
                {
                    using (Transaction trs = dbXref.TransactionManager.StartTransaction())
                    {

                        FeatureLineStyle fls = trs.GetObject(styleHostId, OpenMode.ForRead) as FeatureLineStyle;
                        string styleName = fls.Name;
                        ObjectId flsty = ObjectId.Null;
                        if (!civDocHost.Styles.FeatureLineStyles.Contains(styleName))
                        {
                            // Only the name is taken from the xref style here; the new style gets
                            // just the component layers and the two linetypes set below.
                            flsty = civDocHost.Styles.FeatureLineStyles.Add(fls.Name);

                            using (Transaction trx = dbHost.TransactionManager.StartTransaction())
                            {
                                // The document lock is held while layers and linetypes are added
                                // and the new style is edited.
                                using (DocumentLock docLock = activeDoc.LockDocument())
                                {
                                    FeatureLineStyle newStyle = trx.GetObject(flsty, OpenMode.ForWrite, false) as FeatureLineStyle;
                                    LayerTable lst = (LayerTable)trx.GetObject(dbHost.LayerTableId, OpenMode.ForRead);
                                    LinetypeTable ltt = (LinetypeTable)trx.GetObject(dbHost.LinetypeTableId, OpenMode.ForRead);
                                    // Order matters: indices 0 to 3 are the profile components, 4
                                    // is model, 5 is plan and 6 is the section marker, and the
                                    // same indices are written back to the new style below.
                                    List<string> layerNames = new List<string> { fls.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.Vertical).Layer
                            , fls.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.CrossSlopes).Layer
                            , fls.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.LongSlopes).Layer
                            , fls.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.Profile).Layer
                            //
                            , fls.GetFeatureLineDisplayStyleModel().Layer //Model
                            , fls.GetFeatureLineDisplayStylePlan().Layer //Plan
                            , fls.GetSectionMarkerDisplayStyleSection().Layer //Section
                            };
                                    List<string> linetypeNames = new List<string> { fls.GetFeatureLineDisplayStyleModel().Linetype, fls.GetFeatureLineDisplayStylePlan().Linetype };
                                    //
                                    for (int i = 0; i < layerNames.Count(); i++)
                                    {
                                        // Keeps only the text after the last '|'. For example,
                                        // "Site|FL-Plan" becomes "FL-Plan", and a name without '|'
                                        // stays as it is.
                                        layerNames[i] = layerNames[i].Split('|')[layerNames[i].Split('|').Length - 1];
                                        if (!dbHost.HasLayer(layerNames[i]))
                                        {
                                            // The new layer takes its color, transparency,
                                            // description and line weight from the first host
                                            // layer whose name ends in '|' plus the root name.
                                            // With no such layer, it keeps default properties.
                                            using (LayerTableRecord ltr1 = new LayerTableRecord())
                                            {
                                                string description = "";
                                                // tr here is a Transparency value and not a
                                                // transaction; it holds the matched layer's
                                                // transparency until the record has been added to
                                                // the table.
                                                Autodesk.AutoCAD.Colors.Transparency tr = new Autodesk.AutoCAD.Colors.Transparency();
                                                ltr1.Name = layerNames[i];
                                                foreach (ObjectId loid in lst)
                                                {
                                                    LayerTableRecord ltoR = trx.GetObject(loid, OpenMode.ForRead) as LayerTableRecord;
                                                    if (ltoR.Name.EndsWith("|" + layerNames[i]))
                                                    {
                                                        ltr1.Color = ltoR.Color;
                                                        tr = ltoR.Transparency;
                                                        description = ltoR.Description;
                                                        ltr1.LineWeight = ltoR.LineWeight;
                                                        //check for linetype
                                                        LinetypeTableRecord ltyR = trx.GetObject(ltoR.LinetypeObjectId, OpenMode.ForRead) as LinetypeTableRecord;
                                                        // A dependent linetype is cloned under its root name
                                                        // when the host lacks that name. The new layer's own
                                                        // linetype is not assigned here.
                                                        if (ltyR.Name.Contains("|"))
                                                        {
                                                            string nm = ltyR.Name.Split('|')[ltyR.Name.Split('|').Length - 1];
                                                            if (!ltt.Has(nm))
                                                            {
                                                                LinetypeTableRecord lttR = ltyR.Clone() as LinetypeTableRecord;
                                                                lttR.Name = nm;
                                                                if (!ltt.IsWriteEnabled)
                                                                    ltt.UpgradeOpen();
                                                                ltt.Add(lttR);
                                                                trx.AddNewlyCreatedDBObject(lttR, true);
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                                if (!lst.IsWriteEnabled)
                                                    lst.UpgradeOpen();
                                                lst.Add(ltr1);
                                                ltr1.Description = description;
                                                ltr1.Transparency = tr;
                                                trx.AddNewlyCreatedDBObject(ltr1, true);
                                            }
                                        }
                                    }
                                    // Applies the same root-name rule to the model and plan
                                    // linetypes: a missing root linetype is cloned from the first
                                    // host linetype ending in '|' plus the name.
                                    for (int i = 0; i < linetypeNames.Count(); i++)
                                    {
                                        linetypeNames[i] = linetypeNames[i].Split('|')[linetypeNames[i].Split('|').Length - 1];
                                        if (!ltt.Has(linetypeNames[i]))
                                        {
                                            foreach (ObjectId ltid in ltt)
                                            {
                                                LinetypeTableRecord ltr0 = trx.GetObject(ltid, OpenMode.ForRead, true) as LinetypeTableRecord;
                                                if (ltr0.Name.EndsWith("|" + linetypeNames[i]))
                                                {
                                                    LinetypeTableRecord ltr1 = ltr0.Clone() as LinetypeTableRecord;
                                                    ltr1.Name = linetypeNames[i];
                                                    if (!ltt.IsWriteEnabled)
                                                        ltt.UpgradeOpen();
                                                    ltt.Add(ltr1);
                                                    trx.AddNewlyCreatedDBObject(ltr1, true);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    newStyle.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.Vertical).Layer = layerNames[0];
                                    newStyle.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.CrossSlopes).Layer = layerNames[1];
                                    newStyle.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.LongSlopes).Layer = layerNames[2];
                                    newStyle.GetDisplayStyleProfile(FeatureLineDisplayStyleProfileType.Profile).Layer = layerNames[3];
                                    //
                                    newStyle.GetFeatureLineDisplayStyleModel().Layer = layerNames[4];
                                    newStyle.GetFeatureLineDisplayStylePlan().Layer = layerNames[5];
                                    newStyle.GetSectionMarkerDisplayStyleSection().Layer = layerNames[6];
                                    //
                                    if (linetypeNames[0] != "ByLayer")
                                        newStyle.GetFeatureLineDisplayStyleModel().Linetype = linetypeNames[0];
                                    if (linetypeNames[1] != "ByLayer")
                                        newStyle.GetFeatureLineDisplayStylePlan().Linetype = linetypeNames[1];
                                    //
                                    trx.Commit();
                                    //
                                }
                            }
                        }
                        // Runs for both existing and newly added styles, giving the copied feature
                        // line the host style with the xref style's name.
                        ObjectId flId = civDocHost.Styles.FeatureLineStyles[styleName];
                        if (flId != ObjectId.Null)
                        {
                            copiedFLine.StyleId = flId;
                        }
                        trs.Commit();
                    }
                }
                catch (Exception ex)
                {
                }
                //
                using (Transaction tr = dbXref.TransactionManager.StartTransaction())
                {

                    // The feature line's layer is resolved again to its root. The copy moves to
                    // that host layer only if it exists, otherwise its layer stays as created.
                    string fllayerName = fLine.Layer.GetXREFLayerNameRoot();
                    dbHost.CheckXREFLayer(fllayerName, fLine.LayerId, dbXref);
                    LayerTable ltf = (LayerTable)tr.GetObject(dbHost.LayerTableId, OpenMode.ForRead);
                    if (dbHost.HasLayer(fllayerName))
                        copiedFLine.LayerId = ltf[fllayerName];
                    //
                    tr.Commit();
                }

                //Transfer Property Sets    
                TransferPropertySetData(copiedFLine, fLine, DataSetObjType.FeatureLine);
                // Commits the xref-side work of this transaction, including the appended and then
                // erased helper curve.
                otr.Commit();
            }
        }
        /// <summary>
        /// Creates a cogo point at the xref point's location with its raw description. It then
        /// copies label placement, the point and label styles matched by name, the name and number,
        /// description keys, scales, user-defined properties, property sets, display properties and
        /// layer. Styles are imported from the xref drawing first when either one is missing from
        /// the host.
        /// </summary>
        private static void CreateCogoPoint(ObjectId objId, Database dbXref, Database dbHost)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Get the cogo point we're copying
            CogoPoint sourcePt = objId.GetObject(OpenMode.ForWrite, false, true) as CogoPoint;

            // Get the current CivilDocument and add the new point
            CivilDocument civDocHost = CivilApplication.ActiveDocument;
            ObjectId copiedPtId = civDocHost.CogoPoints.Add(sourcePt.Location, sourcePt.RawDescription, true);

            // Get the new point and set its properties to match the source
            CogoPoint copiedPt = copiedPtId.GetObject(OpenMode.ForWrite, false, true) as CogoPoint;
            copiedPt.DescriptionFormat = sourcePt.DescriptionFormat;
            copiedPt.LabelLocation = sourcePt.LabelLocation;
            copiedPt.LabelRotation = sourcePt.LabelRotation;

            if (sourcePt.StyleId != ObjectId.Null)
            {
                using (Transaction tr = acDoc.TransactionManager.StartTransaction())
                {
                    StyleBase pointStyle = tr.GetObject(sourcePt.StyleId, OpenMode.ForRead) as StyleBase;
                    // A point with no label style has a null label style id, and no label style
                    // is exported or matched for it.
                    StyleBase pointLabelStyle = sourcePt.LabelStyleId.IsNull ? null : tr.GetObject(sourcePt.LabelStyleId, OpenMode.ForRead) as StyleBase;
                    string styleName = pointStyle.Name;
                    ObjectId flsty = ObjectId.Null;
                    // Styles are imported only when the point style name, or a present label
                    // style's name, is missing from the host. When there is no label style, a zero
                    // handle is passed so that CloneStyleImp skips the label step.
                    if (!civDocHost.Styles.PointStyles.Contains(styleName) ||
                        (pointLabelStyle != null && !civDocHost.Styles.LabelStyles.PointLabelStyles.LabelStyles.Contains(pointLabelStyle.Name))
                        )
                    {
                        CloneStyle(dbXref, pointStyle.Handle, pointLabelStyle?.Handle ?? new Handle(0));
                    }
                    PointStyleCollection pstyls = civDocHost.Styles.PointStyles;
                    // Linear search by name over the host point styles; the first match wins. With
                    // no match, for instance when the import did not run or failed, the point
                    // keeps the style it was created with.
                    for (int i = 0; i < pstyls.Count; i++)
                    {
                        ObjectId plsty = pstyls[i];
                        PointStyle pointStyle1 = tr.GetObject(plsty, OpenMode.ForRead) as PointStyle;
                        if (pointStyle1.Name == pointStyle.Name)
                        {
                            copiedPt.StyleId = plsty;
                            break;
                        }

                    }
                    LabelStyleCollection plstyls = civDocHost.Styles.LabelStyles.PointLabelStyles.LabelStyles;
                    for (int i = 0; i < plstyls.Count; i++)
                    {
                        ObjectId plsty = plstyls[i];
                        LabelStyle pointLabelStyle1 = tr.GetObject(plsty, OpenMode.ForRead) as LabelStyle;
                        // With no source label style, the right side is null and no named host
                        // style equals it, so the label style stays as created.
                        if (pointLabelStyle1.Name == pointLabelStyle?.Name)
                        {
                            copiedPt.LabelStyleId = plsty;
                            break;
                        }

                    }
                    tr.Commit();
                }
            }
            copiedPt.MarkerRotation = sourcePt.MarkerRotation;
            // NOTE: I would have thought this would set the name based on the description key
            //with the exception of the error trap, but it doesn't appear to which necessitates
            // the subsequent call to "Renumber".
            try
            {
                // A failure to copy the point name is ignored; the renumber below still runs.
                copiedPt.PointName = sourcePt.PointName;
            }
            catch (Exception ex)
            {
            }
            // IncrementToAvoidDuplicate resolves a clash by moving to a higher free number. For
            // example, source number 100 stays 100 if it is free, otherwise the next free number
            // after it is used.
            copiedPt.Renumber(sourcePt.PointNumber, PointNumberResolveType.IncrementToAvoidDuplicate);
            // The raw description is set again after renumbering, and the description keys are
            // reapplied so the key-driven formatting is worked out in the host.
            copiedPt.RawDescription = sourcePt.RawDescription;
            copiedPt.ApplyDescriptionKeys();
            copiedPt.ScaleXY = sourcePt.ScaleXY;
            copiedPt.ScaleZ = sourcePt.ScaleZ;
            copiedPt.ShowToolTip = sourcePt.ShowToolTip;
            // Copies the user-defined property values first, then the property set data.
            TransferUDPData(civDocHost, copiedPt, sourcePt);
            TransferPropertySetData(copiedPt, sourcePt, DataSetObjType.CogoPoint);
            copiedPt.Color = sourcePt.Color;
            copiedPt.ColorIndex = sourcePt.ColorIndex;
            copiedPt.Linetype = sourcePt.Linetype;
            copiedPt.LinetypeScale = sourcePt.LinetypeScale;
            copiedPt.LineWeight = sourcePt.LineWeight;
            copiedPt.Material = sourcePt.Material;

            if (Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PSTYLEMODE").ToString().Equals("0"))
            {
                // if PSTYLEMODE is 0 then set the name of the plot style
                try
                {
                    copiedPt.PlotStyleName = sourcePt.PlotStyleName;
                }
                catch (Exception Exc)
                {
                }
            }
            copiedPt.Transparency = sourcePt.Transparency;

            // Transfer the layer
            string layerName = sourcePt.Layer.GetXREFLayerNameRoot();
            dbHost.CheckXREFLayer(layerName, sourcePt.LayerId, dbXref);
            if (dbHost.HasLayer(layerName))
                copiedPt.Layer = layerName;
        }
        /// <summary>
        /// Finds a database that owns the xref style handles. If the xref drawing is also open as a
        /// document, that document's database is used; otherwise the file is read into a temporary
        /// database, which is disposed after the export. Handles are passed instead of ids because
        /// the lookup may happen in a different Database instance from the one the ids came from. A
        /// file that cannot be read silently skips the import.
        /// </summary>
        private static void CloneStyle(Database xdb, Handle pointStyleHandle, Handle labelStyleHandle)
        {
            Document activeDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database dbHost = activeDoc.Database;

            foreach (Document doc in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
            {
                // A match needs the document name and the xref filename to be the same string,
                // path included.
                if (doc.Name == xdb.Filename)
                {
                    CloneStyleImp(pointStyleHandle, labelStyleHandle, activeDoc, dbHost, doc.Database);
                    return;
                }
            }
            string xpath = xdb.Filename;
            // Created without default objects and with no document attached, only to read the
            // file.
            Database xrefDb = new Database(false, true);
            using (xrefDb)
            {
                try
                {
                    xrefDb.ReadDwgFile(xpath, FileOpenMode.OpenForReadAndReadShare,
                        false, "");
                }
                catch
                {
                    return;
                }
                CloneStyleImp(pointStyleHandle, labelStyleHandle, activeDoc, dbHost, xrefDb);
            }
        }
        /// <summary>
        /// Turns each handle into an id in the source database, without creating a missing one, and
        /// exports the style to the host using the OverwriteUnreferencedStyles resolver. The label
        /// style is handled only when its handle is not zero.
        /// </summary>
        private static void CloneStyleImp(Handle pointStyleHandle, Handle labelStyleHandle, Document doc, Database currentDb, Database sourceDb)
        {
            using (Transaction tr = sourceDb.TransactionManager.StartTransaction())
            {
                ObjectId pointStyleId = sourceDb.GetObjectId(false, pointStyleHandle, 0);

                StyleBase pointStyle = tr.GetObject(pointStyleId,
                            OpenMode.ForRead) as StyleBase;
                if (pointStyle != null)
                {
                    pointStyle.ExportTo(currentDb, StyleConflictResolverType.OverwriteUnreferencedStyles);
                }
                if (labelStyleHandle != new Handle(0))
                {
                    ObjectId labelStyleId = sourceDb.GetObjectId(false, labelStyleHandle, 0);
                    StyleBase labelStyle = tr.GetObject(labelStyleId, OpenMode.ForRead) as StyleBase;
                    if (labelStyle != null)
                    {
                        labelStyle.ExportTo(currentDb, StyleConflictResolverType.OverwriteUnreferencedStyles);
                    }
                }

                tr.Commit();
            }
        }
        /// <summary>
        /// Values are read from the third argument (the xref point) and written to the second (the
        /// new host point).
        /// </summary>
        private static void TransferUDPData(CivilDocument civDocHost, CogoPoint hostCogoPt, CogoPoint xrefCogoPt)
        {
            // Loop through and transfer over all the UDP data
            foreach (UDP udp in civDocHost.PointUDPs)
            {
                // Loops over the host's point UDP definitions, so only properties defined in the
                // host are copied. Each type is read from the xref point and written to the host
                // point with its typed overload. A failure on one property is ignored so the rest
                // still transfer.
                if (udp != null)
                {
                    if (udp is Autodesk.Civil.DatabaseServices.UDPString)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.UDPString str = udp as Autodesk.Civil.DatabaseServices.UDPString;
                            string s = xrefCogoPt.GetUDPValue(str);
                            hostCogoPt.SetUDPValue(str, s);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else if (udp is Autodesk.Civil.DatabaseServices.UDPBoolean)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.UDPBoolean str = udp as Autodesk.Civil.DatabaseServices.UDPBoolean;
                            bool b = xrefCogoPt.GetUDPValue(str);
                            hostCogoPt.SetUDPValue(str, b);
                        }
                        catch (Exception ex)
                        {}
                    }
                    else if (udp is Autodesk.Civil.DatabaseServices.UDPDouble)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.UDPDouble str = udp as Autodesk.Civil.DatabaseServices.UDPDouble;
                            double d = xrefCogoPt.GetUDPValue(str);
                            hostCogoPt.SetUDPValue(str, d);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else if (udp is Autodesk.Civil.DatabaseServices.UDPEnumeration)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.UDPEnumeration str = udp as Autodesk.Civil.DatabaseServices.UDPEnumeration;
                            string s = xrefCogoPt.GetUDPValue(str);
                            hostCogoPt.SetUDPValue(str, s);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    else if (udp is Autodesk.Civil.DatabaseServices.UDPInteger)
                    {
                        try
                        {
                            Autodesk.Civil.DatabaseServices.UDPInteger str = udp as Autodesk.Civil.DatabaseServices.UDPInteger;
                            int i = xrefCogoPt.GetUDPValue(str);
                            hostCogoPt.SetUDPValue(str, i);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads every property set on the source as a set name mapped to its attribute list, and
        /// writes each set onto the host object with one SetProperties call per set name, using the
        /// given object type.
        /// </summary>
        private static void TransferPropertySetData(DBObject hostObj, DBObject xrefObj, DataSetObjType objType)
        {
            Dictionary<string, List<SHPAttribute>> psets = PropertySetTools.GetProperties(xrefObj);
            foreach (KeyValuePair<string, List<SHPAttribute>> kvp in psets)
            {
                PropertySetTools.SetProperties(hostObj, kvp.Value, kvp.Key, null, objType, true);
            }
        }

        private static void UnhighlightSubEntities(List<FullSubentityPath> paths)
        {
            // Iterate through our selection set paths and unhighlight them
            foreach (FullSubentityPath path in paths)
            {
                    // A subentity path lists its ids from the outermost container inward, so index
                    // 0 is the top-level entity the highlight was drawn on. Its highlight for that
                    // path is removed.
                    Entity entity = path.GetObjectIds()[0].GetObject(OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        entity.Unhighlight(path, false);
                    }
            }
        }
    }
}
