/*
 * Turns a shapefile line-string geometry into either a Civil 3D feature line or a plain 2D or 3D
 * polyline in model space. ProcessLineString collects the vertices, lets
 * GetCreateFeatureLineInformation pick the highest-priority matching setting or fall back to the
 * current defaults, and then builds a polyline. When the result should be a feature line,
 * ProcessFeatureLine creates it from that polyline, applies style and layer, logs it and erases
 * the polyline. When the result should be a polyline, ProcessPolyline keeps the polyline, sets its
 * layer and logs it. Site lookups are cached in DwgSettings.Sites, and a site that is not found
 * there may be created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using OSGeo.FDO.Geometry;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Settings;
using static AeccSHPImportExportApp.Settings.AllSettings;
using AeccSHPImportExportApp.UI;

namespace AeccSHPImportExportApp.Creators
{
    public class CreatorsFeatureLine : CreatorsBase
    {
        /// <summary>
        /// Returns the ObjectId of the kept polyline or the new feature line. It returns
        /// ObjectId.Null when the polyline could not be made or when feature line creation failed.
        /// Property set information from every matching setting is appended to propSetInfoToAssign
        /// for the caller.
        /// </summary>
        public static ObjectId ProcessLineString(IGeometry geometry, AllSettings cmdSettings,
            FeatureLineSettings featureLineSettings, List<SHPAttribute> featureAttributes,
            ref List<PropertySetInformation> propSetInfoToAssign, int shpId, string shpFileName)
        {
            ILineString lineString = geometry as ILineString;
            using (Point3dCollection pt3DColl = new Point3dCollection())
            {
                foreach (IDirectPosition pos in lineString.Positions)
                {
                    // Vertices with no Z come through as NaN and are stored at elevation 0.0, so a
                    // 2D shapefile gives a flat line.
                    double zValue = pos.Z;
                    if (double.IsNaN(zValue))
                        zValue = 0.0;
                    pt3DColl.Add(new Point3d(pos.X, pos.Y, zValue));
                }

                ObjectId siteObjId = ObjectId.Null;
                string flName = "";
                ObjectId flStylObjId = ObjectId.Null;
                string layerName = "";
                bool isPolyline = false;
                bool is3dPolyline = false;
                // Stays true until a matching setting fills the values;
                // GetCreateFeatureLineInformation then uses it to decide whether to apply the
                // defaults.
                bool useDefaults = true;
                GetCreateFeatureLineInformation(cmdSettings, featureLineSettings, featureAttributes, ref siteObjId,
                    ref flName, ref flStylObjId, ref useDefaults, ref propSetInfoToAssign, ref layerName,
                    ref isPolyline, ref is3dPolyline, out string flSettingUsed, out string siteName);
                ObjectId polylinObjId;
                ObjectId flObjId = ObjectId.Null;
                // Only a setting marked polyline but not 3D gets a 2D polyline. Every other case,
                // including every feature line, gets a 3D polyline, so vertex elevations reach the
                // feature line.
                if (isPolyline && !is3dPolyline)
                    polylinObjId = CreatePolyline(pt3DColl);
                else
                    polylinObjId = Create3DPolyline(pt3DColl);
                if (polylinObjId.IsNull)
                    return ObjectId.Null;
                ObjectId retId = ObjectId.Null;
                // In the feature line branch the polyline is only an intermediate source and is
                // erased inside ProcessFeatureLine.
                if (isPolyline)
                {
                    ProcessPolyline(shpId, shpFileName, layerName, flSettingUsed, siteName, polylinObjId);
                    retId = polylinObjId;
                }
                else
                {
                    ProcessFeatureLine(shpId, shpFileName, ref siteObjId, flName, ref flStylObjId, layerName, flSettingUsed,
                        siteName, ref polylinObjId, ref flObjId);
                    retId = flObjId;
                }
                return retId;
            }
        }

        /// <summary>
        /// A null siteObjId means a siteless feature line. A creation exception is logged and
        /// leaves flObjId null, so styling and logging are skipped.
        /// </summary>
        private static void ProcessFeatureLine(int shpId, string shpFileName, ref ObjectId siteObjId, string flName, ref ObjectId flStylObjId,
            string flLayerName, string flSettingName, string siteName, ref ObjectId polyObjId, ref ObjectId flObjId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            if (siteObjId.IsNull)
            {
                try
                {
                    flObjId = FeatureLine.Create(flName, polyObjId);
                }
                catch (Exception ex)
                {
                    Logger.ErrorLogInformation.Add(new ErrorLogInfo
                    {
                        ErrorLocation = "Create Feature Line Siteless",
                        ErrorMessage = ex.Message,
                        OtherInfo = "Make sure SP1.1 is installed."
                    });
                }
            }
            else
            {
                try
                {
                    flObjId = FeatureLine.Create(flName, polyObjId, siteObjId);
                }
                catch (Exception ex)
                {
                    Logger.ErrorLogInformation.Add(new ErrorLogInfo
                    {
                        ErrorLocation = "Create Feature Line on-site",
                        ErrorMessage = ex.Message,
                        OtherInfo = "Make sure SP1.1 is installed."
                    });
                }
            }
            // Style is applied only when one was resolved, and layer only when a name was given;
            // otherwise the feature line keeps whatever FeatureLine.Create assigned.
            if (flObjId != ObjectId.Null)
            {
                // Opened for write even if the entity sits on a locked layer, so style and layer
                // can still be changed.
                FeatureLine fl = flObjId.GetObject(OpenMode.ForWrite, false, true) as FeatureLine;
                if (flStylObjId != ObjectId.Null)
                    fl.StyleId = flStylObjId;
                if (!string.IsNullOrEmpty(flLayerName))
                    fl.LayerId = db.GetLayerObjId(flLayerName);
                Logger.AddFLLogInfo(fl.Handle.ToString(), fl.Layer, flSettingName, shpId, shpFileName, fl.StyleName, siteName);
                WriteFileName(fl, shpFileName);
            }
            // The source polyline is erased whether or not the feature line was created, so a
            // failed import leaves nothing in the drawing.
            EraseFromObjId(polyObjId);
        }

        private static void ProcessPolyline(int shpId, string shpFileName, string flLayerName, string flSettingName, string siteName, ObjectId polyObjId)
        {
            Curve curve = polyObjId.GetObject(OpenMode.ForWrite, false, true) as Curve;
            if (!string.IsNullOrEmpty(flLayerName))
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                curve.LayerId = db.GetLayerObjId(flLayerName);
            }

            // A plain polyline has no feature line style, so the log gets an empty style name.
            Logger.AddFLLogInfo(curve.Handle.ToString(), curve.Layer, flSettingName, shpId, shpFileName, "", siteName);
            WriteFileName(curve, shpFileName);
        }

        /// <summary>
        /// Fills the creation values from the first matching feature line setting, or from the
        /// current setting set when no setting matches. settingUsed names the source, either the
        /// setting name or "Defaults", for the log.
        /// </summary>
        private static void GetCreateFeatureLineInformation(AllSettings cmdSettings,
            FeatureLineSettings featureLineSettings, List<SHPAttribute> featureAttributes,
            ref ObjectId siteObjId, ref string flName, ref ObjectId flStylObjId, ref bool useDefaults,
            ref List<PropertySetInformation> propSetInfoToAssign, ref string layerName, ref bool isPolyline, ref bool is3dPolyline,
            out string settingUsed, out string siteName)
        {
            settingUsed = "";
            siteName = "";
            if (featureLineSettings.FeatLineSettings.Count() > 0)
            {
                // Keeps only the settings whose requirements the feature's attributes meet, then
                // sorts them by ascending Priority. For example, if two matching settings have
                // priorities 3 and 1, the one with priority 1 comes first.
                List<FeatureLineSetting> flSettings = featureLineSettings.FeatLineSettings.Where(f =>
                    f.MeetsRequirements(featureAttributes, f.IdName, f.IdsFound)).OrderBy(f => f.Priority).ToList();

                if (flSettings.Count > 0)
                {
                    settingUsed = flSettings[0].Name;
                    siteObjId = GetSiteObjId(cmdSettings, flSettings[0].SiteName);
                    siteName = flSettings[0].SiteName;
                    // The name is built from the setting's NameFormat and the feature attributes,
                    // and is checked against the existing feature line names so it does not
                    // collide.
                    flName = flSettings[0].GetNextAvailableName(cmdSettings.ExistingFeatureLineNames, featureAttributes,
                        flSettings[0].NameFormat);
                    flStylObjId = flSettings[0].GetFeatureLineStyleObjId(cmdSettings);
                    layerName = flSettings[0].GetLayerName(cmdSettings);
                    useDefaults = false;
                    // Property set information is gathered from all matching settings, not only
                    // from the one whose other values are used.
                    foreach (List<PropertySetInformation> p in flSettings.Select(p => p.PropSetInfo))
                        propSetInfoToAssign.AddRange(p);
                    isPolyline = flSettings[0].IsPolyline;
                    is3dPolyline = flSettings[0].Is3dPolyline;
                }
            }
            if (useDefaults)
            {
                settingUsed = "Defaults";
                siteObjId = cmdSettings.CurrentSettingSet.DefaultSiteObjId;
                siteName = cmdSettings.CurrentSettingSet.FeatureLineSiteName;
                flStylObjId = DwgSettings.GetFeatureLineStyleObjId(cmdSettings.CurrentSettingSet.FeatureLineStyleName);
                layerName = cmdSettings.CurrentSettingSet.FeatureLineLayerName;
                // is3dPolyline is not set here and keeps the caller's initial false, so the
                // defaults always produce a feature line built from a 3D polyline.
                isPolyline = false;
            }
        }

        private static ObjectId Create3DPolyline(Point3dCollection pt3DColl)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId polyObjId = ObjectId.Null;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                // A simple, open 3D polyline through every vertex in order.
                using (Polyline3d poly = new Polyline3d(Poly3dType.SimplePoly, pt3DColl, false))
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    btr.AppendEntity(poly);
                    trans.AddNewlyCreatedDBObject(poly, true);
                    polyObjId = poly.ObjectId;
                }
                // Committing adds the new entity to model space, so the returned id stays valid
                // after the transaction closes.
                trans.Commit();
            }
            return polyObjId;
        }

        private static ObjectId CreatePolyline(Point3dCollection pt3DColl)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId polyObjId = ObjectId.Null;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                using (Polyline poly = new Polyline())
                {
                    BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    // Each vertex is flattened with ToPoint2d, so Z is dropped. Bulge 0 and start
                    // and end widths 0 give straight, zero-width segments.
                    for (int i = 0; i < pt3DColl.Count; i++)
                        poly.AddVertexAt(i, pt3DColl[i].ToPoint2d(), 0, 0, 0);

                    btr.AppendEntity(poly);
                    trans.AddNewlyCreatedDBObject(poly, true);
                    polyObjId = poly.ObjectId;
                }
                trans.Commit();
            }
            return polyObjId;
        }

        /// <summary>
        /// Resolves a site in this order: an empty name uses the default site name; a siteless name
        /// returns Null; a cached site with a non-null id is reused; otherwise a valid name gets a
        /// new site; anything else falls back to the default site id.
        /// </summary>
        private static ObjectId GetSiteObjId(AllSettings cmdSettings, string siteName)
        {
            if (string.IsNullOrEmpty(siteName))
                return DwgSettings.GetSiteObjId(cmdSettings.CurrentSettingSet.FeatureLineSiteName);
            // The siteless check ignores case and accepts either SitelessName or the literal
            // "{Siteless}".
            if (siteName.ToUpper() == SitelessName.ToUpper() || siteName.ToUpper() == "{Siteless}".ToUpper())
                return ObjectId.Null;
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // The drawing's sites are read once and cached on DwgSettings, so later features reuse
            // the list.
            if (DwgSettings.Sites == null)
                DwgSettings.Sites = civilDoc.GetSites();
            // Unlike the siteless check, this lookup matches the name with case-sensitive
            // equality.
            List<SiteItem> sites = DwgSettings.Sites.Where(s => s.SiteName == siteName).ToList();
            if (sites.Count() > 0 && sites[0].SiteObjId != ObjectId.Null)
                return sites[0].SiteObjId;
            // The newly created site is added to the cache, so later features that name the same
            // site reuse it instead of creating another.
            if (siteName != SitelessName && !siteName.HasBadCivil3DNameCharacters())
            {
                ObjectId objId = Site.Create(civilDoc, siteName);
                SiteItem site = new SiteItem { SiteName = siteName, SiteObjId = objId };
                DwgSettings.Sites.Add(site);
                return objId;
            }
            // Reached for names with characters Civil 3D rejects, which then use the current
            // setting set's default site.
            return cmdSettings.CurrentSettingSet.DefaultSiteObjId;
        }
    }
}
