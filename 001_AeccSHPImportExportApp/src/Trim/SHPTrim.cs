using System;
using System.Collections.Generic;
using System.Linq;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.UI.Windows;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;

namespace AeccSHPImportExportApp.Trim
{
    /// <summary>
    /// Trims feature lines, polylines, lines and 3D polylines. TrimFeatureLines cuts a picked
    /// object where it crosses other curves and removes the picked piece; TrimFeaturesAtBoundary
    /// cuts objects where they cross a closed boundary and removes the pieces inside or outside.
    /// Kept pieces replace the object, with its layer, style, site and property sets.
    /// </summary>
    public static class SHPTrim
    {
        #region Commands

        /// <summary>
        /// Asks for feature lines, polylines or 3D polylines to trim, one pick at a time, until
        /// Enter or cancel. Each picked object is cut where it crosses other curves, and the pieces
        /// holding a pick are removed.
        /// </summary>
        public static void RunTrimCommand()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            try
            {
                var dxfNames = new[] { typeof(FeatureLine), typeof(Polyline), typeof(Polyline3d) }.Select(t => RXObject.GetClass(t).DxfName);
                var filterList = new[] { new TypedValue((int)DxfCode.Start, string.Join(",", dxfNames)) };

                bool picked = true;
                while (picked)
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        SelectedTrimPointHolder holder = ed.GetEntitiesSinglePick($"\n{Properties.Resources.Select_Feature_Lines_Polylines_or_3D_Polylines_}",
                            $"\n{Properties.Resources.Select_entities_to_remove_}", filterList);
                        picked = holder.SelectedTrimPoints.Count > 0;
                        foreach (SelectedTrimPoint selectedTrimPt in holder.SelectedTrimPoints)
                        {
                            TrimAtPicks(ed, selectedTrimPt);
                        }
                        tr.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("RunTrimCommand", ex.Message);
            }
        }

        /// <summary>
        /// Opens the boundary trim window; on OK the chosen objects (or, with automatic selection,
        /// the objects crossing the boundary) are trimmed at the boundary. A boundary drawn in the
        /// window is erased at the end.
        /// </summary>
        public static void RunBoundaryTrimCommand()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            try
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    var model = new BoundaryTrimModel();
                    var window = new BoundaryTrimWindow(model);
                    if (window.ShowModalWindow() && model.BoundaryDef != null && !model.BoundaryDef.BoundaryObjId.IsNull)
                    {
                        List<ObjectId> objIdsToTrim = model.IsSelectAutomatically
                            ? GetObjectsCrossingBoundary(doc.Editor, model.BoundaryDef.BoundaryObjId, model.IsFilterOnLayer ? LayerItem.GetLayerNames(model.LayerNames) : null)
                            : model.ObjIdsToTrim.ToList();
                        TrimAtBoundary(model.BoundaryDef.BoundaryObjId, objIdsToTrim, model.IsTrimOutsideBoundary,
                            model.ShouldRetainPropertySetData, model.ShouldDeleteNontrimmableObjects);
                    }
                    model.DeletePreviousBoundaryDefinition();
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("RunBoundaryTrimCommand", ex.Message);
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// Asks for one closed curve as the trim boundary; false when none was picked.
        /// </summary>
        public static bool GetBoundaryObjectId(out ObjectId objId)
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            List<TypedValue> filterList = GetCurveTypedValues(HostApplicationServices.WorkingDatabase.GetLayerItems());
            objId = ed.GetClosedCurve(filterList, $"\n{Properties.Resources.Select_closed_boundary_}", $"\n{Properties.Resources.Boundary_must_be_closed}");
            return !objId.IsNull;
        }

        /// <summary>
        /// Selection filter for the curves that can be trimmed (feature lines, polylines, lines and
        /// 3D polylines) on the given layers; no layers means any layer.
        /// </summary>
        public static List<TypedValue> GetCurveTypedValues(List<LayerItem> layers)
        {
            var dxfNames = new[] { typeof(FeatureLine), typeof(Polyline), typeof(Line), typeof(Polyline3d) }.Select(t => RXObject.GetClass(t).DxfName);
            var typedValues = new List<TypedValue> { new TypedValue((int)DxfCode.Start, string.Join(",", dxfNames)) };
            if (layers != null && layers.Count > 0)
            {
                typedValues.Add(new TypedValue((int)DxfCode.LayerName, string.Join(",", layers.Select(l => l.LayerName))));
            }
            return typedValues;
        }

        /// <summary>
        /// Asks for curves that pass the filter; false when none were selected.
        /// </summary>
        public static bool GetCurves(string addPrompt, string removePrompt, List<TypedValue> filter, out List<ObjectId> objIds)
        {
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            objIds = ed.GetEntities(addPrompt, removePrompt, filter.ToArray());
            return objIds.Count > 0;
        }

        /// <summary>
        /// The objects a fence along the boundary crosses, without the boundary itself; with layer
        /// names given, only those on one of the layers.
        /// </summary>
        private static List<ObjectId> GetObjectsCrossingBoundary(Editor ed, ObjectId boundaryObjId, List<string> layerNames)
        {
            return ed.GetObjectIdsByCurve(boundaryObjId)
                .Where(id => id != boundaryObjId)
                .Where(id => layerNames == null || layerNames.Count == 0 || layerNames.Contains(((Entity)id.GetObject(OpenMode.ForRead)).Layer))
                .ToList();
        }

        #endregion

        #region Trimming

        /// <summary>
        /// Cuts each object where it crosses the boundary and removes the pieces outside the
        /// boundary (trimOutside) or inside it. An object that does not cross keeps or loses its
        /// whole length the same way. Objects that are not trimmable curves are erased when
        /// deleteNontrimmable is set. Needs a transaction on the working database.
        /// </summary>
        public static void TrimAtBoundary(ObjectId boundaryObjId, List<ObjectId> objIdsToTrim, bool trimOutside, bool retainPropertySetData, bool deleteNontrimmable)
        {
            var boundary = boundaryObjId.GetObject(OpenMode.ForRead) as Curve;
            MPolygon mpg = TrimSplitSegment.GetMPolygon(boundary.ToPolyline());
            if (mpg == null)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"\n{Properties.Resources.Boundary_must_be_closed}");
                return;
            }

            foreach (ObjectId objId in objIdsToTrim.Where(id => id != boundaryObjId && !id.IsErased))
            {
                var entity = objId.GetObject(OpenMode.ForRead) as Entity;
                if (!IsTrimmable(entity))
                {
                    if (deleteNontrimmable)
                    {
                        entity.UpgradeOpen();
                        entity.Erase();
                    }
                    continue;
                }

                var curve = (Curve)entity;
                List<TrimSplitSegment> segments = GetTrimSplitSegments(curve, GetCrossingParameters(curve, boundary));
                foreach (TrimSplitSegment segment in segments)
                {
                    segment.CheckToUseSegment(curve.GetPointAtParameter(segment.MidpointParam), mpg, trimOutside);
                }
                SplitAndReplace(curve, segments, retainPropertySetData);
            }
        }

        /// <summary>
        /// Cuts the picked object where it crosses other curves and removes the pieces that hold a
        /// pick. An object that crosses nothing is left as it is.
        /// </summary>
        private static void TrimAtPicks(Editor ed, SelectedTrimPoint selectedTrimPt)
        {
            var curve = selectedTrimPt.ObjIdToTrim.GetObject(OpenMode.ForRead) as Curve;
            var parameters = new List<double>();
            foreach (ObjectId crossingId in ed.GetObjectIdsByCurve(curve.ObjectId).Where(id => id != curve.ObjectId))
            {
                if (crossingId.GetObject(OpenMode.ForRead) is Curve crossing)
                {
                    parameters.AddRange(GetCrossingParameters(curve, crossing));
                }
            }
            if (parameters.Count == 0)
            {
                ed.WriteMessage("\n" + Properties.Resources.No_objects_to_modify_found);
                return;
            }

            List<TrimSplitSegment> segments = GetTrimSplitSegments(curve, parameters);
            foreach (TrimSplitSegment segment in segments)
            {
                segment.CheckToUseSegment(selectedTrimPt.CrossingPoints);
            }
            SplitAndReplace(curve, segments, true);
        }

        private static bool IsTrimmable(Entity entity)
        {
            return entity is FeatureLine || entity is Line || entity is Polyline3d || entity?.GetType() == typeof(Polyline);
        }

        /// <summary>
        /// Parameters on the curve where it crosses the other curve in plan, ends left out.
        /// </summary>
        private static List<double> GetCrossingParameters(Curve curve, Curve other)
        {
            var points = new Point3dCollection();
            curve.IntersectWith(other, Intersect.OnBothOperands, new Plane(Point3d.Origin, Vector3d.ZAxis), points, IntPtr.Zero, IntPtr.Zero);
            double tol = Tolerance.Global.EqualPoint;
            return points.Cast<Point3d>()
                .Select(p => curve.GetParameterAtPoint(curve.GetClosestPointToProjected(p)))
                .Where(p => p > curve.StartParam + tol && p < curve.EndParam - tol)
                .ToList();
        }

        /// <summary>
        /// The pieces of the curve between its start, the given parameters and its end, in order.
        /// </summary>
        private static List<TrimSplitSegment> GetTrimSplitSegments(Curve curve, IEnumerable<double> parameters)
        {
            List<double> bounds = new[] { curve.StartParam }.Concat(parameters.OrderBy(p => p).Distinct()).Concat(new[] { curve.EndParam }).ToList();
            var segments = new List<TrimSplitSegment>();
            for (int i = 0; i < bounds.Count - 1; i++)
            {
                segments.Add(new TrimSplitSegment
                {
                    StartParam = bounds[i],
                    StartPoint = curve.GetPointAtParameter(bounds[i]),
                    EndParam = bounds[i + 1],
                    EndPoint = curve.GetPointAtParameter(bounds[i + 1])
                });
            }
            return segments;
        }

        /// <summary>
        /// Replaces the curve by its pieces that are not marked for deletion. Nothing changes when
        /// no piece is marked; the curve is erased when all are.
        /// </summary>
        private static void SplitAndReplace(Curve curve, List<TrimSplitSegment> segments, bool retainPropertySetData)
        {
            segments = TrimSplitSegment.ConsolidateTrimSegments(segments);
            if (!segments.Any(s => s.DeleteSegment)) return;

            Dictionary<string, List<SHPAttribute>> propSets = retainPropertySetData ? PropertySetTools.GetProperties(curve) : new Dictionary<string, List<SHPAttribute>>();
            var owner = curve.OwnerId.GetObject(OpenMode.ForWrite) as BlockTableRecord;
            curve.UpgradeOpen();
            if (segments.All(s => s.DeleteSegment))
            {
                curve.Erase();
                return;
            }

            List<Entity> pieces = curve is FeatureLine featureLine
                ? SplitFeatureLine(featureLine, segments, owner)
                : SplitCurve(curve, segments, owner);
            foreach (Entity piece in pieces)
            {
                foreach (KeyValuePair<string, List<SHPAttribute>> propSet in propSets)
                {
                    PropertySetTools.SetProperties(piece, propSet.Value, propSet.Key, null, DataSetObjType.FeatureLine, true);
                }
            }
        }

        private static List<Entity> SplitCurve(Curve curve, List<TrimSplitSegment> segments, BlockTableRecord owner)
        {
            DBObjectCollection splitCurves = curve.GetSplitCurves(TrimSplitSegment.GetSplitPoints(segments));
            var pieces = new List<Entity>();
            int i = 0;
            foreach (Entity piece in splitCurves)
            {
                if (!segments[i++].DeleteSegment)
                {
                    owner.AppendEntity(piece);
                    curve.Database.TransactionManager.AddNewlyCreatedDBObject(piece, true);
                    pieces.Add(piece);
                }
            }
            curve.Erase();
            return pieces;
        }

        /// <summary>
        /// The flat curve of the feature line is split and each kept piece becomes a feature line
        /// with the original's name (numbered after the first), style, site and layer; elevations
        /// are put back from the original's point data, the split points included.
        /// </summary>
        private static List<Entity> SplitFeatureLine(FeatureLine featureLine, List<TrimSplitSegment> segments, BlockTableRecord owner)
        {
            List<FeatureLinePointData> featLinePntData = featureLine.GetFeatureLinePointData(TrimSplitSegment.GetSplitPoints(segments));
            featureLine.FlattenPointData(true);
            DBObjectCollection splitCurves = featureLine.GetFlatCurve().GetSplitCurves(TrimSplitSegment.GetSplitPointsZeroElev(segments));
            string name = featureLine.Name;
            ObjectId siteId = featureLine.SiteId;
            ObjectId styleId = featureLine.StyleId;
            string layer = featureLine.Layer;
            featureLine.Erase();

            List<string> ftrLnNames = CivilApplication.ActiveDocument.GetFeatureLineNames();
            var pieces = new List<Entity>();
            int i = 0;
            foreach (Curve crv in splitCurves)
            {
                if (segments[i++].DeleteSegment) continue;

                ObjectId crvId = owner.AppendEntity(crv);
                owner.Database.TransactionManager.AddNewlyCreatedDBObject(crv, true);
                string pieceName = name.CheckNameAndIncrement(ftrLnNames);
                ftrLnNames.Add(pieceName);
                ObjectId fLObjId = siteId.IsNull ? FeatureLine.Create(pieceName, crvId) : FeatureLine.Create(pieceName, crvId, siteId);
                crv.Erase();

                var piece = fLObjId.GetObject(OpenMode.ForWrite) as FeatureLine;
                piece.StyleId = styleId;
                piece.Layer = layer;
                piece.AssignFeatureLinePointData(featLinePntData);
                pieces.Add(piece);
            }
            return pieces;
        }

        #endregion
    }
}
