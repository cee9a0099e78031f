/*
 * Extension methods on the AutoCAD Editor that collect object ids, collect picked points on
 * curves, and move the view. The ObjectId-list helpers work three ways: a filtered select-all over
 * the whole drawing, a recursive walk of model space through block definitions, or a fence or
 * interactive pick. GetEntitiesSinglePick passes each picked point to AddPickedPointToHolder,
 * which projects it onto its curve and groups the points per object in a SelectedTrimPointHolder.
 * PanToObjectIds opens entities, PanToEntities merges their extents, and Zoom is then called with
 * a centre and a zero factor, so the view is only recentred. Several methods call
 * ObjectId.GetObject without starting a transaction, so the caller must already have one open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AeccSHPImportExportApp.Export;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.Trim;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace AeccSHPImportExportApp.Extensions
    {
    /// <summary>
    /// Stateless extension class; the only object that outlives a call is the message filter, which
    /// GetEntitiesSinglePick adds and removes within a single call.
    /// </summary>
    public static class EditorExtensions
        {
        /// <summary>
        /// Returns every DBPoint in the drawing without prompting, or an empty list when there is
        /// none.
        /// </summary>
        public static List<ObjectId> GetAllDBPoints (this Editor ed)
            {
            // The filter value is the DXF name read from the runtime class, so it matches what the
            // database stores for that type.
            TypedValue[] typVals = { new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof (DBPoint)).DxfName) };
            return GetByTypes(ed, typVals);
            }

        /// <summary>
        /// Same as GetAllDBPoints, but matching Civil 3D feature lines.
        /// </summary>
        public static List<ObjectId> GetAllFeatureLines (this Editor ed)
            {
            TypedValue[] typVals = { new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof (FeatureLine)).DxfName) };
            return GetByTypes(ed, typVals);
            }

        /// <summary>
        /// Matches lightweight, 2D and 3D polylines in one filter.
        /// </summary>
        public static List<ObjectId> GetAllPolylines (this Editor ed)
            {
            var typVals = new List<TypedValue>();

            // Filter conditions are combined with AND by default. Without this <OR ... OR> pair,
            // an entity would need all three type names at once, so nothing would match.
            typVals.Add(new TypedValue((int) DxfCode.Operator, "<OR"));
            typVals.Add(new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof (Polyline)).DxfName));
            typVals.Add(new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof (Polyline2d)).DxfName));
            typVals.Add(new TypedValue((int) DxfCode.Start, RXObject.GetClass(typeof (Polyline3d)).DxfName));
            typVals.Add(new TypedValue((int) DxfCode.Operator, "OR>"));

            return GetByTypes(ed, typVals.ToArray());
            }

        /// <summary>
        /// Selects across the whole drawing with no user prompt. Any status other than OK, such as
        /// nothing matching the filter, yields an empty list rather than null.
        /// </summary>
        public static List<ObjectId> GetByTypes (this Editor ed, TypedValue[] typVals)
            {
            var objIds = new List<ObjectId>();

            // Select all objects of the type specified, which may not be polylines
            SelectionFilter filter = new SelectionFilter(typVals);
            PromptSelectionResult result = ed.SelectAll(filter);

            // If the prompt status is OK, objects were selected
            if (result.Status == PromptStatus.OK)
                {
                foreach (var id in result.Value.GetObjectIds())
                    {
                    objIds.Add(id);
                    }
                }

            return objIds;
            }

        /// <summary>
        /// Walks model space and every block definition that model space references. A Point
        /// request collects DBPoints and COGO points. A FeatureLine request collects feature lines
        /// and all three polyline kinds. Any other CivilObjectType collects nothing. Ids found
        /// inside a block come from the block definition, so a block inserted twice contributes its
        /// ids twice.
        /// </summary>
        public static List<ObjectId> GetByTypesNested(this Editor ed, CivilObjectType ctype)
            {
            var objIds = new List<ObjectId>();

            // Uses the active document's database, not the database of the editor passed in.
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // 打开块表以进行读取
            using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                ObjectId blkRecId = ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace];

                GetSubReference(tr, blkRecId, ref objIds, ctype);

                // Only reads take place; committing simply ends the transaction normally.
                tr.Commit();
                }
            return objIds;
            }

        /// <summary>
        /// Depth-first recursion that appends to the caller's list. Every entity is opened for
        /// read, even those that are then ignored.
        /// </summary>
        private static void GetSubReference (Transaction tr, ObjectId blockTableRecordId, ref List<ObjectId> objIds, CivilObjectType ctype)
            {
            BlockTableRecord btr = tr.GetObject(blockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId id in btr )
                {
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;

                // ObjectClass is compared for exact equality, so classes derived from
                // BlockReference are not descended into. Likewise, the type checks below do not
                // match subclasses.
                if (id.ObjectClass == RXObject.GetClass(typeof(BlockReference)))
                    {
                    BlockReference blkref = ent as BlockReference;
                    // Recurses into the block's definition record, not into the reference itself.
                    GetSubReference(tr, blkref.BlockTableRecord, ref objIds, ctype);
                    }

                else
                    {
                    if (ctype == CivilObjectType.Point)
                        {
                        if (id.ObjectClass == RXObject.GetClass(typeof(DBPoint)) ||
                            id.ObjectClass == RXObject.GetClass(typeof(CogoPoint)))
                            {
                            objIds.Add(ent.ObjectId);
                            }
                        }

                    else if (ctype == CivilObjectType.FeatureLine)
                        {
                        if (id.ObjectClass == RXObject.GetClass(typeof(FeatureLine)) ||
                            id.ObjectClass == RXObject.GetClass(typeof(Polyline)) ||
                            id.ObjectClass == RXObject.GetClass(typeof(Polyline2d)) ||
                            id.ObjectClass == RXObject.GetClass(typeof(Polyline3d)))
                            {
                            objIds.Add(ent.ObjectId);
                            }
                        }
                    
                    }
                }
            }

        /// <summary>
        /// Prompts the user with the given add/remove messages. Any status other than OK, such as
        /// cancel or an empty selection, returns an empty list.
        /// </summary>
        public static List<ObjectId> GetEntities (this Editor ed, string promptAdd, string promptRemove, TypedValue[] typVals)
            {
            var resultList = new List<ObjectId>();
            SelectionFilter filter = new SelectionFilter(typVals);

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = promptAdd;
            pso.MessageForRemoval = promptRemove;
            pso.AllowDuplicates = true;
            PromptSelectionResult selectionResult = ed.GetSelection(pso, filter);

            if (selectionResult.Status != PromptStatus.OK)
                {
                return resultList;
                }
            resultList = selectionResult.Value.GetObjectIds().ToList();
            return resultList;
            }

        /// <summary>
        /// Fences across the drawing along the curve's vertices to find objects it crosses. Only
        /// the vertex positions are used; the fence runs straight between them at elevation zero,
        /// in UCS, and on a closed curve back to the first.
        /// </summary>
        public static List<ObjectId> GetObjectIdsByCurve (this Editor ed, ObjectId curveObjId)
            {
            // Fence points are gathered here. The curve's bulges are read but never used, so arc
            // segments are fenced as straight chords.
            var list = new List<ObjectId>();
            var points = new Point3dCollection();

            // Opening the id needs the caller's transaction. Only a Curve gives the Closed flag
            // and the vertex reader used below.
            var sourceEntity = curveObjId.GetObject(OpenMode.ForRead) as Curve;

            double[] xVertices;
            double[] yVertices;
            double[] bulges;
            SHPExportInformation exportInformation = new SHPExportInformation(false);
            sourceEntity.GetVerticesAsArrayLists(exportInformation, out xVertices, out yVertices, out bulges);

            int pointsIndex = 0;
            // The x and y arrays are paired by index, and z is forced to zero.
            foreach (var xVertice in xVertices)
                {
                points.Add(new Point3d(xVertice, yVertices[pointsIndex], 0).ToUCS());
                pointsIndex++;
                }
            // A closed square with four vertices becomes five fence points, the last equal to the
            // first. If the vertex list already ends on the start point, nothing is added.
            if (sourceEntity.Closed && points[points.Count - 1] != points[0])
                {
                points.Add(points[0]);
                }

            // The fence runs along the curve itself, so the source curve is normally among the
            // results.
            var res = ed.SelectFence(points);
            if (res.Status == PromptStatus.OK)
                {
                SelectionSet ss = res.Value;
                if (ss != null)
                    {
                    list = ss.GetObjectIds().ToList();
                    }

                else
                    {
                    // A null set with OK status is only reported; the returned list stays empty.
                    ed.WriteMessage("\n" + Resources.No_objects_to_modify_found);
                    }
                }

            else
                {
                // Any non-OK fence result, including one where nothing was crossed, ends up here
                // with an empty list.
                ed.WriteMessage("\n" + Resources.Fence_selection_failed);
                }
            return list;
            }

        /// <summary>
        /// Repeats nested picks until the user ends the loop. Each picked object's id is stored
        /// with its container chain, and its highlight path is collected. Returns false only when
        /// the user cancelled. Ending with Enter, or any other non-OK status, returns true with
        /// whatever was gathered.
        /// </summary>
        public static bool GetObjectsInXREFS (this Editor ed,
                                        string prompt,
                                        out Dictionary<ObjectId, ObjectId[]> objIdAndContainersDict,
                                        out List<FullSubentityPath> paths)
            {
            objIdAndContainersDict = new Dictionary<ObjectId, ObjectId[]>();
            paths = new List<FullSubentityPath>();

            PromptNestedEntityOptions ppr = new PromptNestedEntityOptions(prompt);
            // Lets Enter end the loop with status None instead of being treated as an error.
            ppr.AllowNone = true;

            PromptNestedEntityResult per;
            do
                {
                per = ed.GetNestedEntity(ppr);
                if (per.Status == PromptStatus.OK)
                    {
                    // A second pick of the same object is ignored, so both the dictionary and the
                    // highlight list stay free of repeats.
                    if (!objIdAndContainersDict.ContainsKey(per.ObjectId))
                        {
                        objIdAndContainersDict.Add(per.ObjectId, per.GetContainers());
                        var path = HighlightSubEntity(per);
                        // Objects whose outermost container is not an Entity get no highlight
                        // path.
                        if (path != FullSubentityPath.Null)
                            {
                            paths.Add(path);
                            }
                        }
                    }
                } while (per.Status == PromptStatus.OK);

            return per.Status != PromptStatus.Cancel;
            }

        /// <summary>
        /// Builds a path from the outermost container down to the picked object, and highlights it
        /// through the outermost entity. Returns FullSubentityPath.Null when that first element
        /// cannot be opened as an Entity.
        /// </summary>
        static FullSubentityPath HighlightSubEntity (PromptNestedEntityResult rs)
            {
            var objId = rs.ObjectId;

            // Get the list of Containers. It may be null if an
            // immediate child of a Block Table Record is selected.
            List<ObjectId> containers = new List<ObjectId>(rs.GetContainers());

            // cover the case where a vertex has been selected, we
            // want the object id of the polyline itself
            if (objId.ObjectClass == RXObject.GetClass(typeof (PolylineVertex3d)))
                {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;
                objId = entity.OwnerId;
                }
            // GetContainers lists the innermost container first. Reversing it makes the path start
            // at the outermost reference. For example, an object picked inside block B nested in
            // reference A gives [B, A], which becomes [A, B, object].
            containers.Reverse();
            containers.Add(objId);

            // A Null subentity type with index zero refers to the whole entity at the end of the
            // path, not to a face or edge.
            var subEntityId = new SubentityId(SubentityType.Null, new IntPtr(0));

            var fullPath = new FullSubentityPath(containers.ToArray(), subEntityId);

            // When the pick had no containers, the first element is the picked object itself, so
            // that object highlights itself.
            var outerBlockRef =
                containers[0].GetObject(OpenMode.ForRead) as Entity;

            if (outerBlockRef == null)
                return FullSubentityPath.Null;
            // Highlight Sub Entity
            outerBlockRef.Highlight(fullPath, false);
            return fullPath;
            }

        /// <summary>
        /// Asks for one selection operation and returns the points picked on each selected curve.
        /// On cancel, or when Enter ends the prompt, the returned holder is empty. When the prompt
        /// ends with nothing selected and Enter was not pressed, the prompt is shown again.
        /// </summary>
        public static SelectedTrimPointHolder GetEntitiesSinglePick (this Editor ed, string promptAdd,
                                                                  string promptRemove,
                                                                  TypedValue[] typVals)
            {

            // The filter's UserPressedEnter flag is what tells an Enter press apart from a pick
            // that missed, since both return status None.
            var myMessageFilter = new MyMessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(myMessageFilter);

            SelectedTrimPointHolder pointHolder = new SelectedTrimPointHolder();

            SelectionFilter filter = new SelectionFilter(typVals);
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = promptAdd;
            pso.MessageForRemoval = promptRemove;
            pso.AllowDuplicates = true;
            // SingleOnly ends the prompt after a single selection operation, instead of looping
            // until Enter.
            pso.SingleOnly = true;
            PromptSelectionResult selectionResult = ed.GetSelection(pso, filter);
            if (selectionResult.Status == PromptStatus.Cancel)
                {
                RemoveMessageFilter(myMessageFilter);
                return pointHolder;
                }

            // The filter is removed before the retry, so each recursive call adds its own filter
            // and filters do not pile up in the message loop.
            if (selectionResult.Status == PromptStatus.None)
                {
                RemoveMessageFilter(myMessageFilter);
                if (myMessageFilter.UserPressedEnter)
                    {
                    return pointHolder;
                    }
                else
                    {
                    // Retries with a copy of the filter array. Each miss adds a stack frame until
                    // the user picks something or presses Enter.
                    return GetEntitiesSinglePick(ed, promptAdd, promptRemove, typVals.ToArray());
                    }
                }


            // The kind of selected object decides which points are used: fence intersections,
            // crossing or window pick points, or the single pick point. Any other kind adds
            // nothing for that object.
            foreach (var selObj in selectionResult.Value)
                {
                // Exact type comparison, so subclasses of these selected-object types would fall
                // through every branch.
                if (selObj.GetType() == typeof (FenceSelectedObject))
                    {
                    FenceSelectedObject fenceSelectedObj = selObj as FenceSelectedObject;
                    foreach(var pick in fenceSelectedObj.GetIntersectionPoints())
                        {
                        // Each point is handed on with its curve, opened through the caller's
                        // transaction, and is then projected onto that curve.
                        var fenceSelectedObjAsCurve = fenceSelectedObj.ObjectId.GetObject(OpenMode.ForRead) as Curve;
                        AddPickedPointToHolder(pointHolder,  fenceSelectedObj.ObjectId, pick.PointOnLine, fenceSelectedObjAsCurve);
                        }
                    }

               else if (selObj.GetType() == typeof(CrossingOrWindowSelectedObject))
                    {
                    CrossingOrWindowSelectedObject crossingOrWindowSelectedObject = selObj as CrossingOrWindowSelectedObject;
                    foreach(var pick in crossingOrWindowSelectedObject.GetPickPoints())
                        {
                        var fenceSelectedObjAsCurve = crossingOrWindowSelectedObject.ObjectId.GetObject(OpenMode.ForRead) as Curve;
                        AddPickedPointToHolder(pointHolder,  crossingOrWindowSelectedObject.ObjectId, pick.PointOnLine, fenceSelectedObjAsCurve);
                        }
                    }

               else if (selObj.GetType() == typeof(PickPointSelectedObject))
                    {
                    PickPointSelectedObject pickPointSelectedObject = selObj as PickPointSelectedObject;

                    var pickPointSelectedObjectAsCurve = pickPointSelectedObject.ObjectId.GetObject(OpenMode.ForRead) as Curve;
                    AddPickedPointToHolder(pointHolder,  pickPointSelectedObject.ObjectId, pickPointSelectedObject.PickPoint.PointOnLine, pickPointSelectedObjectAsCurve);
                    }
                }
            // Normal exit; the cancel and Enter paths above remove the filter themselves.
            RemoveMessageFilter(myMessageFilter);

            return pointHolder;
           }

        /// <summary>
        /// Asks for one curve and accepts it only when it is not a Circle and its start point
        /// equals its end point. A rejected curve prints removePrompt and prompts again,
        /// recursively, until a valid curve is chosen or the prompt ends without OK. In that case
        /// the result is ObjectId.Null.
        /// </summary>
        public static ObjectId GetClosedCurve(this Editor ed, List<TypedValue> typVals, string addPrompt, string removePrompt)
            {
            var opts = new PromptSelectionOptions();
            opts.MessageForAdding = addPrompt;
            opts.MessageForRemoval = removePrompt;
            // SelectEverythingInAperture picks every object under the cursor aperture, but only
            // the first id of the set is checked and returned.
            opts.SelectEverythingInAperture = true;
            opts.SingleOnly = true;

            SelectionFilter filter = new SelectionFilter(typVals.ToArray());

            var selResult = ed.GetSelection(opts, filter);
            if (selResult.Status == PromptStatus.OK)
                {
                // Opening the id needs the caller's transaction.
                Entity ent = selResult.Value.GetObjectIds()[0].GetObject(OpenMode.ForRead) as Entity;
                // Exact type check: circles are turned away even though they are closed.
                if (typeof(Circle) == ent.GetType())
                    {
                    ed.WriteMessage(removePrompt);
                    return GetClosedCurve(ed, typVals, addPrompt, removePrompt);
                    }

                // The filter in typVals must admit only curves, or this cast throws.
                Curve curve = (Curve)ent;
                if (curve.StartPoint != curve.EndPoint)
                    {
                    ed.WriteMessage(removePrompt);
                    return GetClosedCurve(ed, typVals, addPrompt, removePrompt);
                    }

                return selResult.Value.GetObjectIds()[0];
                }
            return ObjectId.Null;
            }

        /// <summary>
        /// Replaces the raw pick with the point on the curve that GetClosestPointToProjected
        /// returns, and stores that point's curve parameter with it. TryGet finds the entry already
        /// made for this object, if any, so several picks on one curve gather in a single entry's
        /// CrossingPoints list instead of creating new entries.
        /// </summary>
        static void AddPickedPointToHolder (SelectedTrimPointHolder selectedTrimPtHolder, ObjectId selectedObjId , Point3d intersectionPt, Curve fenceSelectedObjAsCurve)
            {

            SelectedTrimPoint selectedTrimPt;

            Point3d closestPoint = fenceSelectedObjAsCurve.GetClosestPointToProjected(intersectionPt);
            double parameterOnCurve = fenceSelectedObjAsCurve.GetParameterAtPoint(closestPoint);
            var intersectionPoint = new TrimIntersectionPoint
                {
                IntersectionPt = closestPoint,
                Parameter = parameterOnCurve,
                };

            if (!selectedTrimPtHolder.TryGet(selectedObjId, out selectedTrimPt))
                {
                selectedTrimPt = new SelectedTrimPoint();
                selectedTrimPt.ObjIdToTrim = selectedObjId;
                selectedTrimPtHolder.SelectedTrimPoints.Add(selectedTrimPt);
                }

            selectedTrimPt.CrossingPoints.Add(intersectionPoint);
            }

        /// <summary>
        /// When pMin and pMax are both the origin, they are replaced by drawing extents. In model
        /// space those are the model extents. With CVPORT 1, meaning paper space itself, they are
        /// the paper extents. Inside a floating viewport they are the model extents again. A
        /// non-origin centre switches to centre mode, where a window the size of the current view
        /// is placed around it. A non-zero factor scales the view size; a zero factor keeps the
        /// size and only recentres.
        /// </summary>
        public static void Zoom(this Editor ed, Point3d pMin, Point3d pMax, Point3d pCenter, double dFactor)
            {
            Database db = ed.Document.Database;

            // Get the extents of the current space if no points
            // or only center point is specified
            int nCurVport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
            if (db.TileMode)
                {
                if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                    {
                    pMin = db.Extmin;
                    pMax = db.Extmax;
                    }
                }

            else
                {
                if (nCurVport == 1)
                    {
                    if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                        {
                        pMin = db.Pextmin;
                        pMax = db.Pextmax;
                        }
                    }
                else
                    {
                    if (pMin.Equals(new Point3d()) && pMax.Equals(new Point3d()))
                        {
                        pMin = db.Extmin;
                        pMax = db.Extmax;
                        }
                    }
                }

            // Start a transaction
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                // Get the current view
                using (ViewTableRecord view = ed.GetCurrentView())
                    {
                    Extents3d eExtents;

                    // Translate WCS coordinates to DCS
                    Matrix3d matWCS2DCS;
                    // As built, this product maps display coordinates to world coordinates. It is
                    // inverted below, before the extents are transformed.
                    matWCS2DCS = Matrix3d.PlaneToWorld(view.ViewDirection);
                    matWCS2DCS = Matrix3d.Displacement(view.Target - Point3d.Origin) * matWCS2DCS;
                    matWCS2DCS = Matrix3d.Rotation(-view.ViewTwist,
                                                   view.ViewDirection,
                                                   view.Target) *
                                 matWCS2DCS;

                    // If a center point is specified, define the min and max 
                    // point of the extents
                    // for Center and Scale modes
                    if (pCenter.DistanceTo(Point3d.Origin) != 0)
                        {
                        pMin = new Point3d(pCenter.X - (view.Width / 2),
                                           pCenter.Y - (view.Height / 2), 0);

                        pMax = new Point3d((view.Width / 2) + pCenter.X,
                                           (view.Height / 2) + pCenter.Y, 0);
                        }

                    // Create an extents object using a line
                    using (Line acLine = new Line(pMin, pMax))
                        {
                        // The line's bounds put the two corners in order. For example, pMin (10,5)
                        // and pMax (2,8) give extents from (2,5) to (10,8).
                        eExtents = new Extents3d(
                                acLine.Bounds.Value.MinPoint,
                                acLine.Bounds.Value.MaxPoint);
                        }

                    // Calculate the ratio between the width and height of the current view
                    double dViewRatio;
                    dViewRatio = (view.Width / view.Height);

                    // Tranform the extents of the view
                    matWCS2DCS = matWCS2DCS.Inverse();
                    eExtents.TransformBy(matWCS2DCS);

                    double dWidth;
                    double dHeight;
                    Point2d pNewCentPt;

                    // Check if the center was specified (Center or Scale)
                    if (pCenter.DistanceTo(Point3d.Origin) != 0)
                        {
                        dWidth = view.Width;
                        dHeight = view.Height;

                        // The centre is converted to display coordinates only when the factor is
                        // zero. With a non-zero factor it is used as given.
                        if (dFactor == 0)
                            {
                            pCenter = pCenter.TransformBy(matWCS2DCS);
                            }

                        pNewCentPt = new Point2d(pCenter.X, pCenter.Y);
                        }
                    else // Working with an extents
                        {
                        // Calculate the new width and height of the current view
                        dWidth = eExtents.MaxPoint.X - eExtents.MinPoint.X;
                        dHeight = eExtents.MaxPoint.Y - eExtents.MinPoint.Y;

                        // Get the center of the view
                        pNewCentPt = new Point2d(
                                ((eExtents.MaxPoint.X + eExtents.MinPoint.X) * 0.5),
                                ((eExtents.MaxPoint.Y + eExtents.MinPoint.Y) * 0.5));
                        }

                    // Check to see if the new width fits in current window
                    if (dWidth > (dHeight * dViewRatio)) dHeight = dWidth / dViewRatio;

                    // Resize and scale the view
                    if (dFactor != 0)
                        {
                        view.Height = dHeight * dFactor;
                        view.Width = dWidth * dFactor;
                        }

                    // Set the center of the view
                    view.CenterPoint = pNewCentPt;

                    // Set the current view
                    ed.SetCurrentView(view);
                    }

                // Commit the transaction
                acTrans.Commit();
                }
            }

        /// <summary>
        /// Only x and y are used. For min (0,0) and max (100,50), the view is centred on (50,25)
        /// with width 100 and height 50.
        /// </summary>
        public static void ZoomWindow(this Editor ed, Point3d min, Point3d max)
            {
            Point2d pMin = new Point2d(min.X, min.Y);
            Point2d pMax = new Point2d(max.X, max.Y);

            using (ViewTableRecord view = new ViewTableRecord())
                {
                // Set the center of the view
                view.CenterPoint = pMin + (pMax - pMin) / 2.0;

                view.Height = pMax.Y - pMin.Y;
                view.Width = pMax.X - pMin.X;

                ed.SetCurrentView(view);
                }
            }

        public static void ZoomToObjId(this Editor ed, ObjectId objId)
            {
            var objIds = new List<ObjectId>() { objId };
            ZoomToObjIds(ed, objIds);
            }

        /// <summary>
        /// An empty list returns at once. Otherwise the document is locked, the ids are selected
        /// and zoomed to through Utils, and the implied selection is then cleared so the objects do
        /// not stay selected.
        /// </summary>
        public static void ZoomToObjIds(this Editor ed, List<ObjectId> objIds)
            {
            if (objIds.Count == 0)
                return;

            // Locks the active document, not the editor's own document.
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
                {
                using (var tr = doc.TransactionManager.StartTransaction())
                    {
                    Utils.SelectObjects(objIds.ToArray());
                    Utils.ZoomObjects(true);
                    ed.SetImpliedSelection(new ObjectId[] { });

                    tr.Commit();
                    }
                }
            }

        /// <summary>
        /// The WCS extents are transformed by the inverse of the current UCS matrix, so they are in
        /// UCS terms before being passed to ZoomWindow.
        /// </summary>
        public static void ZoomEntity(this Editor ed, Entity ent)
            {
            var extent3d = ent.GeometricExtents;
            extent3d.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
            ZoomWindow(ed, extent3d.MinPoint, extent3d.MaxPoint);
            }

        /// <summary>
        /// Null, erased and invalid ids are skipped before anything is opened. The entities are
        /// read from the working database.
        /// </summary>
        public static void PanToObjectIds(this Editor ed, List<ObjectId> objIds)
            {
            if (objIds.Count == 0)
                {
                return;
                }

            using (Transaction tr = HostApplicationServices.WorkingDatabase
                .TransactionManager.StartTransaction())
                {
                List<Entity> entities = objIds
                    .Where(p => !p.IsErased && !p.IsNull && p.IsValid)
                    .Select(p => p.GetObject(OpenMode.ForRead) as Entity)
                    .ToList();

                ed.PanToEntities(entities);

                tr.Commit();
                }
            }

        /// <summary>
        /// The first entity's extents start the box. Starting from a default Extents3d would pull
        /// the origin into the box.
        /// </summary>
        public static void PanToEntities(this Editor ed, List<Entity> entities)
            {
            var extent = new Extents3d();
            bool isFirst = true;
            foreach (Entity ent in entities)
                {
                if (isFirst)
                    {
                    extent = ent.GeometricExtents;
                    isFirst = false;
                    }
                else
                    {
                    extent.AddExtents(ent.GeometricExtents);
                    }
                }

            // Passing the box centre with factor 0 recentres the view on the entities without
            // resizing it. With an empty list the box stays at the origin, so Zoom falls back to
            // recentring on the drawing extents.
            ed.Zoom(extent.MinPoint, extent.MaxPoint,
                             new Point3d((extent.MinPoint.X + extent.MaxPoint.X) / 2,
                                         (extent.MinPoint.Y + extent.MaxPoint.Y) / 2, 0), 0);
            }

        /// <summary>
        /// Detaches the filter that GetEntitiesSinglePick added, on each of that method's exit
        /// paths.
        /// </summary>
        static void RemoveMessageFilter(MyMessageFilter filter)
            {
            System.Windows.Forms.Application.RemoveMessageFilter(filter);
            }
        }
    }
