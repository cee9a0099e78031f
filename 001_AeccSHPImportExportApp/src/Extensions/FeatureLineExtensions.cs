/*
 * Extension methods that turn Civil 3D feature lines, polylines and 3D polylines into
 * SHPFeatureLine records, read single curve properties by name for queries, and record, flatten
 * and reapply feature line point elevations. GetSHPFeatureLineData measures the curve according to
 * its exact type, then hands the record and the curve's property-set values to FillSHPFileInfo.
 * GetFeatureLinePointData captures elevation, PI and split points with their curve parameters, and
 * AssignFeatureLinePointData replays such a list onto another feature line. FlattenPointData sets
 * point elevations to zero or removes elevation points. Point edits swallow failures one point at
 * a time, so one bad point does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

namespace AeccSHPImportExportApp.Extensions
{
    using AeccSHPImportExportApp.Palette;
    using AeccSHPImportExportApp.PropertySets;
    using AeccSHPImportExportApp.Query;
    using AeccSHPImportExportApp.Settings;
    using AeccSHPImportExportApp.Trim;
    using System.Reflection;
    using AeccSHPImportExportApp.Utilities;
    using AeccSHPImportExportApp.Properties;
    using AcadUtilities.Extensions;

    public static class FeatureLineExtensions
    {
        /// <summary>
        /// Gets the shp file information.
        /// </summary>
        /// <param name="fl">The feature line.</param>
        /// <param name="importDate">The import date.</param>
        /// <param name="importEventName">Name of the import event.</param>
        /// <param name="shpFileDate">The SHP file date.</param>
        /// <param name="shpPathAndFileName">Name of the SHP path and file.</param>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public static SHPFeatureLine GetSSHPFileInfo(this FeatureLine fl, DateTime importDate, string importEventName, DateTime shpFileDate, string shpPathAndFileName, SHPFeatureLines parent)
        {
            // Measurements are stored as formatted strings through the Format helpers; SHPFileName
            // keeps only the file-name part of the path, so a path ending in "dir\lines.shp" gives
            // "lines.shp" while SHPPathAndFile keeps the whole path.
            SHPFeatureLine shpFileInformation = new SHPFeatureLine(parent)
            {
                Area = fl.Area.FormatArea(),
                ImportDate = importDate,
                ImportEventName = importEventName,
                LayerName = fl.Layer,
                Length2D = fl.Length2D.FormatDistance(),
                Length3D = fl.Length3D.FormatDistance(),
                MaxElevation = fl.MaxElevation.FormatElevation(),
                MinGrade = fl.MinGrade.FormatGrade(),
                MinimumElevation = fl.MinElevation.FormatElevation(),
                Name = fl.Name,
                ObjId = fl.ObjectId,
                SHPFileDate = shpFileDate,
                SHPFileName = System.IO.Path.GetFileName(shpPathAndFileName),
                SHPPathAndFile = shpPathAndFileName,
                StyleName = fl.StyleName
            };

            return shpFileInformation;
        }

        /// <summary>
        /// Gets the feature line property.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="objProperty">The object property.</param>
        /// <returns></returns>
        public static object GetFeatureLineProperty(this Curve fl, QueryObjectProperty objProperty)
        {
            try
            {
                // StyleId and SiteId are object ids, so for feature lines they are opened for read
                // and their names are returned instead; for other curves these names fall through
                // to the reflection lookup below.
                if (objProperty.PropertyName == "StyleId")
                {
                    var fLine = fl as FeatureLine;
                    if (fLine != null)
                    {
                        Autodesk.AutoCAD.DatabaseServices.ObjectId styleId = fLine.StyleId;
                        return (styleId.GetObject(OpenMode.ForRead) as StyleBase).Name;
                    }
                }
                else if (objProperty.PropertyName == "SiteId")
                {
                    var fLine = fl as FeatureLine;
                    if (fLine != null)
                    {
                        Autodesk.AutoCAD.DatabaseServices.ObjectId objId = fLine.SiteId;
                        // A feature line not assigned to a site has a null SiteId and is reported
                        // under the configured siteless name rather than opened.
                        if (objId.IsNull)
                        {
                            return AllSettings.SitelessName;
                        }
                        else
                        {
                            objId = fLine.SiteId;
                            return (objId.GetObject(OpenMode.ForRead) as Site).Name;
                        }
                    }
                }

                // Any other property is read by reflection on the runtime type, so the name must
                // match a public property of that type exactly; an unknown name gives null.
                PropertyInfo propInfo =
                    fl.GetType().GetProperty(objProperty.PropertyName);

                if (propInfo != null)
                {
                    return propInfo.GetValue(fl);
                }
            }
            // Ignore errors and return null
            catch (Exception ex)
            {
                // Failures raised inside a reflected getter arrive wrapped with this message and
                // are dropped without logging; other errors are logged, and every failure ends in
                // a null result.
                if (ex.Message != "Exception has been thrown by the target of an invocation.")
                {
                    C3DRUtilities.WriteErrorMessage("GetFeatureLineProperty", ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the property set.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="objProperty">The object property.</param>
        /// <returns></returns>
        public static object GetPropertySet(this Curve fl, QueryObjectProperty objProperty)
        {
            // Passes the set or classification name and the property name on to GetProperty and
            // returns its result unchanged.
            return fl.GetProperty(
                objProperty.UDPClassificationNameOrPropertySetName,
                objProperty.PropertyName
                );
        }

        /// <summary>
        /// Gets the SHP feature line data.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <param name="shpFeatureLines">The SHP feature lines.</param>
        /// <returns></returns>
        public static SHPFeatureLine GetSHPFeatureLineData(this Curve curve, SHPFeatureLines shpFeatureLines)
        {
            if (curve == null)
            {
                return null;
            }

            // Property-set values are read first and merged into the record by FillSHPFileInfo at
            // the end, after the geometry fields are filled.
            Dictionary<string, List<SHPAttribute>> propSetDataCol = curve.GetProperties();
            var shpFeatureLine = new SHPFeatureLine(shpFeatureLines);

            shpFeatureLine.LayerName = curve.Layer;

            // Types are compared exactly, so subclasses of these three types and any other curve
            // get no geometry fields, only the layer, object id and property-set data.
            if (curve.GetType() == typeof(FeatureLine))
            {
                var featureLine = curve as FeatureLine;
                shpFeatureLine.Length2D = featureLine.Length2D.FormatDistance();
                shpFeatureLine.Length3D = featureLine.Length3D.FormatDistance();
                shpFeatureLine.MaxElevation = featureLine.MaxElevation.FormatElevation();
                shpFeatureLine.MinGrade = featureLine.MinGrade.FormatGrade();
                shpFeatureLine.MinimumElevation = featureLine.MinElevation.FormatElevation();
                shpFeatureLine.Name = featureLine.Name;
                shpFeatureLine.StyleName = featureLine.StyleName;
                shpFeatureLine.Area = curve.Area.FormatArea();
            }
            else if (curve.GetType() == typeof(Polyline))
            {
                // A 2D polyline lies at one elevation, so its length serves as both 2D and 3D
                // length, its Elevation as both minimum and maximum, and its grade is zero.
                var pline = curve as Polyline;
                shpFeatureLine.Length2D = pline.Length.FormatDistance();
                shpFeatureLine.Length3D = pline.Length.FormatDistance();
                shpFeatureLine.MaxElevation = pline.Elevation.FormatElevation();
                shpFeatureLine.MinGrade = 0.0.FormatGrade();
                shpFeatureLine.MinimumElevation = pline.Elevation.FormatElevation();
                shpFeatureLine.Name = string.Empty;
                shpFeatureLine.StyleName = string.Empty;
                shpFeatureLine.Area = curve.Area.FormatArea();
            }
            else if (curve.GetType() == typeof(Polyline3d))
            {

                var poly3d = curve as Polyline3d;

                // Projecting onto the world XY plane along its normal flattens the 3D polyline,
                // and the distance at the end parameter of that projection is the horizontal
                // length.
                var plane =
                    new Plane(
                        new Point3d(0.0, 0.0, 0.0),
                        new Vector3d(0.0, 0.0, 1.0)
                    );

                Curve cvProjectedToPlane = poly3d.GetProjectedCurve(plane, plane.Normal);

                // If no projection is returned, Length2D is left unset.
                if (cvProjectedToPlane != null)
                {
                    double len = cvProjectedToPlane.GetDistanceAtParameter(cvProjectedToPlane.EndParam);
                    shpFeatureLine.Length2D = len.FormatDistance();
                }

                // Slopes here are absolute rise over 3D segment length, as computed by
                // GetElevationParameters, and the minimum slope becomes MinGrade.
                poly3d.GetElevationParameters(out double minElevation, out double maxElevation,
                    out double minSlope, out double maxSlope);

                shpFeatureLine.Length3D = poly3d.Length.FormatDistance(); ;
                shpFeatureLine.MaxElevation = maxElevation.FormatElevation();
                shpFeatureLine.MinGrade = minSlope.FormatGrade();
                shpFeatureLine.MinimumElevation = minElevation.FormatElevation();
                shpFeatureLine.Name = string.Empty;
                shpFeatureLine.StyleName = string.Empty;
                // No area is computed for 3D polylines; zero is stored.
                shpFeatureLine.Area = 0.0.FormatArea();
            }

            shpFeatureLine.ObjId = curve.ObjectId;

            curve.FillSHPFileInfo(propSetDataCol, shpFeatureLine);

            return shpFeatureLine;
        }
        /// <summary>
        /// Gets the feature line point data.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="splitPts">The split PTS.</param>
        /// <returns></returns>
        public static List<FeatureLinePointData> GetFeatureLinePointData(this FeatureLine fl, Point3dCollection splitPts)
        {
            // The list holds elevation points, then PI points, then split points, grouped by kind
            // rather than sorted by parameter; each entry carries the curve parameter used to
            // place it later.
            List<FeatureLinePointData> flPtDatas = new List<FeatureLinePointData>();
            ProcessElevationPoints(fl, FeatureLinePointType.ElevationPoint, flPtDatas);
            ProcessElevationPoints(fl, FeatureLinePointType.PIPoint, flPtDatas);
            ProcessElevationPoints(fl, splitPts, flPtDatas);
            return flPtDatas;
        }

        /// <summary>
        /// Gets the feature line point data.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <returns></returns>
        public static List<FeatureLinePointData> GetFeatureLinePointData(this FeatureLine fl)
        {
            // An empty split collection makes the third pass add nothing, so only the line's own
            // elevation and PI points are returned.
            return fl.GetFeatureLinePointData(new Point3dCollection());
        }

        /// <summary>
        /// Processes the elevation points.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="flPtType">Type of the fl pt.</param>
        /// <param name="flPtDatas">The fl pt datas.</param>
        private static void ProcessElevationPoints(
            FeatureLine fl, FeatureLinePointType flPtType, List<FeatureLinePointData> flPtDatas)
        {
            // GetPoints returns only points of the requested type, and each is tagged with that
            // type and its parameter on this line.
            Point3dCollection elevPts = fl.GetPoints(flPtType);
            foreach (Point3d pt3d in elevPts)
            {
                var flPtData = new FeatureLinePointData()
                {
                    Param = fl.GetParameterAtPoint(pt3d),
                    Point = pt3d,
                    PointType = flPtType
                };
                flPtDatas.Add(flPtData);
            }
        }

        /// <summary>
        /// Processes the elevation points.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="splitPts">The split PTS.</param>
        /// <param name="flPtDatas">The fl pt datas.</param>
        private static void ProcessElevationPoints(FeatureLine fl, Point3dCollection splitPts, List<FeatureLinePointData> flPtDatas)
        {
            foreach (Point3d pt in splitPts)
            {
                // A split point need not lie on the line, so it is first snapped to the line's
                // closest point and that point's parameter is taken.
                Point3d ptOnFeatureLine = fl.GetClosestPointToProjected(pt);
                double parameter = fl.GetParameterAtPoint(ptOnFeatureLine);

                // Split points are tagged as PI points, so AssignFeatureLinePointData later sets
                // an elevation by index for them instead of inserting an elevation point.
                var flPtData = new FeatureLinePointData()
                {
                    Param = parameter,
                    Point = ptOnFeatureLine,
                    PointType = FeatureLinePointType.PIPoint
                };
                flPtDatas.Add(flPtData);
            }
        }

        /// <summary>
        /// Gets the flat curve.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <returns></returns>
        public static Curve GetFlatCurve(this FeatureLine fl)
        {
            // Projecting along the Z axis onto the plane through the origin gives a copy of the
            // line with all elevations dropped; a Polyline2d result is converted by ToPolyline,
            // other results are returned as they are.
            Plane plane = new Plane(new Point3d(0, 0, 0), Vector3d.ZAxis);
            var cvElevation = fl.GetProjectedCurve(plane, plane.Normal);

            if (cvElevation is Autodesk.AutoCAD.DatabaseServices.Polyline2d)
            {
                return (cvElevation.ToPolyline());
            }

            return cvElevation;
        }

        /// <summary>
        /// Flattens the point data.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="shouldDeleteElvPts">if set to <c>true</c> [should delete elv PTS].</param>
        public static void FlattenPointData(this FeatureLine fl, bool shouldDeleteElvPts)
        {
            // Elevation points are read before any change; PI points are read afterwards so the
            // second pass sees the line as left by the first.
            Point3dCollection elvPts = fl.GetPoints(FeatureLinePointType.ElevationPoint);

            if (shouldDeleteElvPts)
            {
                DeleteElevData(fl, elvPts);
            }
            else
            {
                FlattenPtPIData(fl, elvPts);
            }

            Point3dCollection PIPts = fl.GetPoints(FeatureLinePointType.PIPoint);
            FlattenPtPIData(fl, PIPts);
        }

        /// <summary>
        /// Deletes the elevation data.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="ptColl">The pt coll.</param>
        private static void DeleteElevData(FeatureLine fl, Point3dCollection ptColl)
        {
            foreach (Point3d pt in ptColl)
            {
                try
                {
                    // A point that cannot be deleted is skipped so the remaining ones are still
                    // processed.
                    fl.DeleteElevationPoint(pt);
                }
                catch (Exception)
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Flattens the elevation data.
        /// </summary>
        /// <param name="fl">The fl.</param>
        /// <param name="ptColl">The pt coll.</param>
        private static void FlattenPtPIData(FeatureLine fl, Point3dCollection ptColl)
        {
            foreach (Point3d pt in ptColl)
            {
                // The all-points list is read again for each point because every deletion or
                // elevation change alters it; any point the edit rejects is skipped.
                try
                {
                    // The point is located among all points of the feature line to give its index,
                    // so elevation points between vertices are set as well as the vertices.
                    Point3dCollection allPts = fl.GetPoints(FeatureLinePointType.AllPoints);
                    fl.SetPointElevation(allPts.IndexOf(pt), 0.0);
                }
                catch (Exception)
                {
                    //Ignore
                }
            }
        }
        /// <summary>
        /// Assigns the feature line point data to flSeg and any new feature lines that are derived from it.
        /// </summary>
        /// <param name="flSeg">The fl seg.</param>
        /// <param name="ptsToAdjust">The pts to adjust.</param>
        public static void AssignFeatureLinePointData(this FeatureLine flSeg, IEnumerable<FeatureLinePointData> ptsToAdjust)
        {
            // A null segment is ignored; otherwise each recorded point is applied by its type, and
            // a failed edit for one point does not stop the others.
            if (flSeg == null)
            {
                return;
            }

            foreach (var ptData in ptsToAdjust)
            {
                switch (ptData.PointType)
                {
                    case FeatureLinePointType.ElevationPoint:
                        try
                        {
                            // Elevation points are inserted at their stored position.
                            flSeg.InsertElevationPoint(ptData.Point);
                        }
                        catch (Exception)
                        {
                            //Ignore
                        }
                        break;
                    case FeatureLinePointType.PIPoint:
                        try
                        {
                            // The whole part of the parameter is used as the point index, since
                            // the cast truncates toward zero: 3.0 selects index 3 and 2.7 selects
                            // index 2; that point then takes the stored Z.
                            double param = flSeg.GetParameterAtPoint(ptData.Point);
                            flSeg.SetPointElevation((int)param, ptData.Point.Z);
                        }
                        catch (Exception)
                        {
                            //Ignore
                        }
                        break;
                    // Entries of type AllPoints and any other type have no effect.
                    case FeatureLinePointType.AllPoints:
                        //Continue
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
