/*
 * Reads styles, point groups, sites, feature lines, points, description key sets, alignments and
 * point group queries from a Civil 3D drawing, and turns them into UI item lists, object ids or
 * SHP palette records. Most methods open objects through ObjectId.GetObject without starting a
 * transaction, so the caller must already have one open. GetPointGroups, GetSHPFeatureLines and
 * GetSHPPoints start their own transaction and end it without committing, because they only read.
 * Label styles are flattened recursively, and each child records its parent's name.
 * GetPointGroupByName may create a point group.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.Settings;
using AeccSHPImportExportApp.Utilities;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Extensions
{
    public static class CivilDocumentExtensions
    {
        /// <summary>
        /// Lists each feature line style as an id and name pair, sorted by name for display.
        /// </summary>
        public static List<UI.StyleItem> GetFeatureLineStyles(this CivilDocument civDoc)
        {
            List<UI.StyleItem> flStyles = new List<UI.StyleItem>();

            foreach (ObjectId flsId in civDoc.Styles.FeatureLineStyles)
            {
                // Opened read-only on the caller's transaction; only the name is read.
                FeatureLineStyle fls = flsId.GetObject(OpenMode.ForRead, false) as FeatureLineStyle;

                UI.StyleItem tmpStyle = new UI.StyleItem
                {
                    StyleId = flsId,
                    StyleName = fls.Name
                };

                flStyles.Add(tmpStyle);
            }

            // OrderBy is stable and uses the default string comparer, so styles with equal names
            // keep their collection order.
            return flStyles.OrderBy(p => p.StyleName).ToList();
        }

        /// <summary>
        /// Returns the id of the first style whose name equals flStyleName by ordinal,
        /// case-sensitive comparison; for example, asking for "ditch" when only "Ditch" exists
        /// finds no match.
        /// </summary>
        public static ObjectId GetFeatureLineStyle(this CivilDocument civDoc, string flStyleName)
        {
            foreach (ObjectId flsId in civDoc.Styles.FeatureLineStyles)
            {
                FeatureLineStyle fls = flsId.GetObject(OpenMode.ForRead, false) as FeatureLineStyle;

                if (fls.Name == flStyleName)
                {
                    return fls.ObjectId;
                }
            }

            // With no match, the method returns the feature line style from the drawing's grading
            // settings, so an unknown or empty name still yields that style's id.
            return civDoc.Settings.GetSettings<SettingsGrading>().Styles.FeatureLineStyleId.Value;
        }

        /// <summary>
        /// Same pattern as the feature line styles: point style ids with their names, sorted by
        /// name.
        /// </summary>
        public static List<UI.StyleItem> GetPointStyles(this CivilDocument civDoc)
        {
            List<UI.StyleItem> ptStyles = new List<UI.StyleItem>();

            foreach (ObjectId style in civDoc.Styles.PointStyles)
            {
                PointStyle ps = style.GetObject(OpenMode.ForRead, false) as PointStyle;

                UI.StyleItem tmpStyle = new UI.StyleItem();
                tmpStyle.StyleId = style;
                tmpStyle.StyleName = ps.Name;

                ptStyles.Add(tmpStyle);
            }

            return ptStyles.OrderBy(p => p.StyleName).ToList();
        }

        public static List<UI.StyleItem> GetPointLabelStyles(this CivilDocument civDoc)
        {
            List<UI.StyleItem> ptStyles = new List<UI.StyleItem>();

            // Only top-level point label styles are enumerated here. They get an empty parent
            // name, and their children are reached through ProcessLabelStyle.
            foreach (ObjectId lblId in civDoc.Styles.LabelStyles.PointLabelStyles.LabelStyles)
            {
                ProcessLabelStyle(ptStyles, lblId, "");
            }

            // Sorting by name mixes children and parents in one flat list; ParentStyleName is what
            // keeps the hierarchy.
            return ptStyles.OrderBy(p => p.StyleName).ToList();
        }

        /// <summary>
        /// Adds one label style to the list under the given parent name, then descends into its
        /// children. It returns the opened style so GetChildren can keep walking from it.
        /// </summary>
        private static LabelStyle ProcessLabelStyle(List<UI.StyleItem> ptStyles, ObjectId objId, string parentName)
        {
            LabelStyle lStyle = objId.GetObject(OpenMode.ForRead, false) as LabelStyle;

            UI.StyleItem tmpStyle = new UI.StyleItem();
            tmpStyle.StyleId = objId;
            tmpStyle.StyleName = lStyle.Name;
            tmpStyle.ParentStyleName = parentName;
            ptStyles.Add(tmpStyle);

            GetChildren(lStyle, lStyle.Name, ref ptStyles);

            return lStyle;
        }

        private static void GetChildren(LabelStyle style, string parentName, ref List<UI.StyleItem> lblStyleItems)
        {
            for (int i = 0; i < style.ChildrenCount; i++)
            {
                // Each child is recorded under parentName. For example, a child "Elevation" of
                // "Standard" becomes an item with StyleName "Elevation" and ParentStyleName
                // "Standard".
                LabelStyle childLblStyle = ProcessLabelStyle(lblStyleItems, style[i], parentName);
                GetChildren(childLblStyle, childLblStyle.Name, ref lblStyleItems);
            }
        }

        /// <summary>
        /// Builds the point group list with an extra entry for choosing no group.
        /// </summary>
        public static List<UI.PointGroupItem> GetPointGroups(this CivilDocument civDoc)
        {
            List<UI.PointGroupItem> ptGroups = new List<UI.PointGroupItem>();

            // Add none value
            UI.PointGroupItem ptGroup = new UI.PointGroupItem();
            // The none entry keeps a default PointGroupId. It is sorted together with the real
            // groups at the end, so it does not necessarily stay first.
            ptGroup.PointGroupName = Settings.AllSettings.NoPointGroup;
            ptGroups.Add(ptGroup);

            // Uses its own transaction on the working database. The transaction is disposed
            // without Commit, which is fine because the groups are only read.
            using (Transaction tran = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                foreach (ObjectId ptGrpId in civDoc.PointGroups)
                {
                    var ptGr = ptGrpId.GetObject(OpenMode.ForRead, false) as PointGroup; ;

                    UI.PointGroupItem tmpPtGrp = new UI.PointGroupItem();
                    tmpPtGrp.PointGroupName = ptGr.Name;
                    tmpPtGrp.PointGroupId = ptGrpId;
                    ptGroups.Add(tmpPtGrp);
                }
            }

            return ptGroups.OrderBy(p => p.PointGroupName).ToList();
        }

        /// <summary>
        /// Lists sites by name for a picker, with a siteless entry on top.
        /// </summary>
        public static List<UI.SiteItem> GetSites(this CivilDocument civDoc)
        {
            List<UI.SiteItem> sites = new List<UI.SiteItem>();
            foreach (ObjectId sId in civDoc.GetSiteIds())
            {
                Site s = sId.GetObject(OpenMode.ForRead, false) as Site;
                UI.SiteItem si = new UI.SiteItem();
                si.SiteName = s.Name;
                si.SiteObjId = sId;
                sites.Add(si);
            }

            // Sorting happens before the siteless entry is inserted, so that entry stays at index
            // 0 whatever its name, unlike the none entry in GetPointGroups. It keeps a default
            // SiteObjId.
            sites = sites.OrderBy(s => s.SiteName).ToList();

            // Add the siteless object
            UI.SiteItem sitelessItem = new UI.SiteItem();
            sitelessItem.SiteName = Settings.AllSettings.SitelessName;
            sites.Insert(0, sitelessItem);

            return sites;
        }

        /// <summary>
        /// Collects feature line names in two passes. The first takes the feature lines owned by
        /// sites; the second adds any found through the active document's editor that are not
        /// already listed.
        /// </summary>
        public static List<string> GetFeatureLineNames(this CivilDocument civDoc)
        {
            List<string> nameList = new List<string>();
            var sites = civDoc.GetSiteIds();
            foreach (ObjectId sId in sites)
            {
                Site s = sId.GetObject(OpenMode.ForRead, false) as Site;

                var fIds = s.GetFeatureLineIds();
                foreach (ObjectId flId in fIds)
                {
                    FeatureLine fl = flId.GetObject(OpenMode.ForRead, false) as FeatureLine;
                    nameList.Add(fl.Name);
                }
            }

            // Add all feature lines in the dwg that haven't been processed, to the UI
            var flds = Application.DocumentManager.MdiActiveDocument.Editor.GetAllFeatureLines();
            // Only this second pass checks for duplicates, with a linear Contains on each name.
            // Equal names from different sites in the first pass all stay in the list.
            foreach (ObjectId flId in flds)
            {
                FeatureLine fl = flId.GetObject(OpenMode.ForRead, false) as FeatureLine;

                if (!nameList.Contains(fl.Name))
                {
                    nameList.Add(fl.Name);
                }
            }

            return nameList;
        }

        /// <summary>
        /// Returns the names of COGO points in CogoPoints order and keeps duplicates. Ids that do
        /// not open as a CogoPoint are skipped, as are points with a null or empty name.
        /// </summary>
        public static List<string> GetPointNames(this CivilDocument civDoc)
        {
            var cPtIds = civDoc.CogoPoints;

            List<string> nameList = new List<string>();

            foreach (ObjectId cPtId in cPtIds)
            {
                CogoPoint cpt = cPtId.GetObject(OpenMode.ForRead, false) as CogoPoint;
                if (cpt == null) continue;
                if (string.IsNullOrEmpty(cpt.PointName)) continue;

                nameList.Add(cpt.PointName);
            }

            return nameList;
        }

        /// <summary>
        /// Returns the PointDescriptionKey object for the given key name.
        /// If the key name is null then it returns null.
        /// If the key set doesn't exist within the document then it seachs the whole document.
        /// </summary>
        /// <param name="civDoc">the current document</param>
        /// <param name="descKeySetName">The desciption key set</param>
        /// <param name="deskKeyName">The desription key</param>
        /// <returns></returns>
        public static PointDescriptionKey GetPointDescriptionKey(this CivilDocument civDoc, string descKeySetName,
            string deskKeyName)
        {
            if (string.IsNullOrEmpty(deskKeyName))
            {
                return null;
            }

            PointDescriptionKeySet pType = null;

            // Key sets are read from the active document's database.
            var pointDescKeySetColl =
                PointDescriptionKeySetCollection.GetPointDescriptionKeySets(Application.DocumentManager.MdiActiveDocument
                    .Database);

            // if no description key set name is given then search document, else look for the description key set
            if (string.IsNullOrEmpty(descKeySetName))
            {
                return GetDesriptionKeyByKeyName(deskKeyName, pointDescKeySetColl);
            }

            // A set name that is not in the collection leaves pType null, which sends the search
            // through every set below.
            if (pointDescKeySetColl.Contains(descKeySetName))
            {
                ObjectId objId = pointDescKeySetColl[descKeySetName];
                pType = objId.GetObject(OpenMode.ForRead, false) as PointDescriptionKeySet;
            }

            // if it fails then search the whole document for the description key
            if (pType == null)
            {
                return GetDesriptionKeyByKeyName(deskKeyName, pointDescKeySetColl);
            }

            // When the named set exists but lacks the key, the method returns null without trying
            // the other sets. The search across all sets runs only when no set name is given or
            // the set is missing.
            if (pType.Contains(deskKeyName))
            {
                return pType[deskKeyName].GetObject(OpenMode.ForRead, false) as PointDescriptionKey;
            }

            return null;
        }

        /// <summary>
        /// Walks the key sets in collection order and returns the first key named deskKeyName; for
        /// example, if sets A and B both hold "TREE" and A comes first, A's key is returned.
        /// Returns null when there are no sets or none holds the key.
        /// </summary>
        private static PointDescriptionKey GetDesriptionKeyByKeyName(string deskKeyName, PointDescriptionKeySetCollection pointDescKeySetColl)
        {
            if (pointDescKeySetColl.Count == 0)
            {
                return null;
            }

            try
            {
                foreach (ObjectId objId in pointDescKeySetColl)
                {
                    PointDescriptionKeySet keySet = objId.GetObject(OpenMode.ForRead, false) as PointDescriptionKeySet;

                    if (keySet.Contains(deskKeyName))
                    {
                        ObjectId keyObjId = keySet[deskKeyName];
                        return keyObjId.GetObject(OpenMode.ForRead, false) as PointDescriptionKey;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during the walk is logged and the method then returns null, so
                // callers cannot tell a failure from a missing key.
                Logger.ErrorLogInformation.Add(new ErrorLogInfo
                {
                    ErrorLocation = "GetDesriptionKeyByKeyName",
                    ErrorMessage = ex.Message,
                    OtherInfo = "Key name not found."
                });
            }

            return null;
        }

        /// <summary>
        /// Finds a point group by name or creates it, so calling it can change the drawing. A null
        /// civDoc returns ObjectId.Null.
        /// </summary>
        public static ObjectId GetPointGroupByName(this CivilDocument civDoc, string ptGroupName)
        {
            if (civDoc == null)
            {
                return ObjectId.Null;
            }

            // See if the point group is already there
            if (civDoc.PointGroups.Contains(ptGroupName))
            {
                return civDoc.PointGroups[ptGroupName];
            }

            // See if the name is bad
            if (StringExtensions.HasBadCivil3DNameCharacters(ptGroupName))
            {
                return ObjectId.Null;
            }

            // Add the point group
            return civDoc.PointGroups.Add(ptGroupName);
        }

        /// <summary>
        /// Builds one item per description key set, each listing its keys by Code value, in the
        /// collections' own order without sorting.
        /// </summary>
        public static List<UI.DescriptionKeySetItem> GetDescriptionKeys(this CivilDocument civDoc)
        {
            List<UI.DescriptionKeySetItem> descKeySetItmes = new List<UI.DescriptionKeySetItem>();
            var DBObjCollection =
                PointDescriptionKeySetCollection.GetPointDescriptionKeySets(
                    Application.DocumentManager.MdiActiveDocument.Database);
            foreach (ObjectId objId in DBObjCollection)
            {
                var person = objId.GetObject(OpenMode.ForRead, false) as PointDescriptionKeySet;

                UI.DescriptionKeySetItem dksItem = new UI.DescriptionKeySetItem();
                dksItem.KeySetName = person.Name;

                // Get the Description keys
                foreach (ObjectId deskKeyObjId in person.GetPointDescriptionKeyIds())
                {
                    PointDescriptionKey deskKey = deskKeyObjId.GetObject(OpenMode.ForRead, false) as PointDescriptionKey;

                    UI.DescriptionKeyItem dkItem = new UI.DescriptionKeyItem();
                    dkItem.DescriptionKeyName = deskKey.Code;
                    dksItem.Keys.Add(dkItem);
                }

                descKeySetItmes.Add(dksItem);
            }

            return descKeySetItmes;
        }

        /// <summary>
        /// Returns null, not an empty list, when civDoc is null. Otherwise it returns one item per
        /// alignment, with its name, id and raw start and end stations, in GetAlignmentIds order.
        /// </summary>
        public static List<UI.AlignmentItem> GetAlignments(this CivilDocument civDoc)
        {
            if (civDoc == null) return null;

            List<UI.AlignmentItem> alInfo = new List<UI.AlignmentItem>();
            var alIds = civDoc.GetAlignmentIds();
            foreach (ObjectId alId in alIds)
            {
                var al = alId.GetObject(OpenMode.ForRead, false) as Alignment;

                UI.AlignmentItem ai = new UI.AlignmentItem();
                ai.AlignmentName = al.Name;
                ai.RawEndStation = al.EndingStation;
                ai.RawStartStation = al.StartingStation;
                ai.ObjId = alId;
                alInfo.Add(ai);
            }

            return alInfo;
        }

        /// <summary>
        /// The three id helpers below each ask the active document's editor for their objects.
        /// </summary>
        public static List<ObjectId> GetAllFeatureLineObjIds(this CivilDocument civDoc)
        {
            List<ObjectId> flObjIds = new List<ObjectId>();

            return Application.DocumentManager.MdiActiveDocument.Editor.GetAllFeatureLines();
        }

        public static List<ObjectId> GetAllPolylineIds(this CivilDocument civDoc)
        {
            List<ObjectId> flObjIds = new List<ObjectId>();

            return Application.DocumentManager.MdiActiveDocument.Editor.GetAllPolylines();
        }

        public static List<ObjectId> GetAllDBPointIds(this CivilDocument civDoc)
        {
            List<ObjectId> flObjIds = new List<ObjectId>();

            return Application.DocumentManager.MdiActiveDocument.Editor.GetAllDBPoints();
        }

        /// <summary>
        /// Gathers palette records for feature lines and polylines whose application extension
        /// dictionary holds a non-empty value under the SHP file name key.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<Palette.SHPFeatureLine> GetSHPFeatureLines(this CivilDocument civDoc, Palette.SHPFeatureLines shpFeatureLines)
        {
            System.Collections.ObjectModel.ObservableCollection<Palette.SHPFeatureLine> slData = new System.Collections.ObjectModel.ObservableCollection<Palette.SHPFeatureLine>();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            // One transaction covers both passes and serves the extension dictionary reads. It
            // ends uncommitted because nothing is modified.
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId flId in civDoc.GetAllFeatureLineObjIds())
                {
                    FeatureLine fl = flId.GetObject(OpenMode.ForRead, false) as FeatureLine;
                    var exDict = fl.GetApplicationExtensionDictionary(tran);

                    // The empty default for a missing entry means objects without the key are
                    // skipped.
                    if (!string.IsNullOrEmpty(exDict.ReadValue(tran, Utilities.CommandSettings.SHPFileNameKey, "")))
                    {
                        Palette.SHPFeatureLine sflData = fl.GetSHPFeatureLineData(shpFeatureLines);
                        slData.Add(sflData);
                    }
                }

                foreach (ObjectId plId in civDoc.GetAllPolylineIds())
                {
                    // Polylines are opened as Curve, and their records go into the same collection
                    // as the feature lines' records.
                    Curve cur = plId.GetObject(OpenMode.ForRead, false) as Curve;
                    var exDict = cur.GetApplicationExtensionDictionary(tran);

                    if (!string.IsNullOrEmpty(exDict.ReadValue(tran, Utilities.CommandSettings.SHPFileNameKey, "")))
                    {
                        Palette.SHPFeatureLine sflData = cur.GetSHPFeatureLineData(shpFeatureLines);
                        slData.Add(sflData);
                    }
                }
            }

            return slData;
        }

        /// <summary>
        /// Applies the same extension dictionary test as GetSHPFeatureLines, first to COGO points
        /// and then to plain DBPoints. A null civDoc returns null.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<Palette.SHPPoint> GetSHPPoints(this CivilDocument civDoc, Palette.SHPPoints shpPoints)
        {
            if (civDoc == null) return null;
            System.Collections.ObjectModel.ObservableCollection<Palette.SHPPoint> spData = new System.Collections.ObjectModel.ObservableCollection<Palette.SHPPoint>();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                // Get all the points within the civ3d dwg
                foreach (ObjectId ptId in civDoc.GetAllPointIds())
                {
                    CogoPoint cpt = ptId.GetObject(OpenMode.ForRead, false) as CogoPoint;
                    var exDict = cpt.GetApplicationExtensionDictionary(tran);

                    if (!string.IsNullOrEmpty(exDict.ReadValue(tran, Utilities.CommandSettings.SHPFileNameKey, "")))
                    {
                        Palette.SHPPoint spData1 = cpt.GetSHPPointData(shpPoints);
                        spData.Add(spData1);
                    }
                }

                // Get all the DBPoints, within the dwg, not processed above i.e. not civil 3d points
                foreach (ObjectId ptId in civDoc.GetAllDBPointIds())
                {
                    DBPoint cpt = ptId.GetObject(OpenMode.ForRead, false) as DBPoint;
                    var exDict = cpt.GetApplicationExtensionDictionary(tran);

                    if (!string.IsNullOrEmpty(exDict.ReadValue(tran, Utilities.CommandSettings.SHPFileNameKey, "")))
                    {
                        Palette.SHPPoint spData1 = cpt.GetSHPPointData(shpPoints);
                        spData.Add(spData1);
                    }
                }
            }

            return spData;
        }

        /// <summary>
        /// True only when the drawing units are meters; feet or any other unit gives false.
        /// </summary>
        public static bool IsMetric(this CivilDocument civDoc)
        {
            return (civDoc.Settings.DrawingSettings.UnitZoneSettings.DrawingUnits == DrawingUnitType.Meters);
        }

        /// <summary>
        /// Returns the id of the first site whose name matches exactly, or ObjectId.Null when none
        /// does. The siteless name from GetSites therefore yields ObjectId.Null unless a real site
        /// shares it.
        /// </summary>
        public static ObjectId GetSiteObjId(this CivilDocument civDoc, string siteName)
        {
            var sites = civDoc.GetSiteIds();
            foreach (ObjectId sitesId in sites)
            {
                Site site = sitesId.GetObject(OpenMode.ForRead, false) as Site;

                if (site.Name == siteName)
                {
                    return sitesId;
                }
            }

            return ObjectId.Null;
        }

        // Property assignment, criteria
        public static List<SurveyDatabase.PointGroupLandXML> GetPointGroupLandXMLCriteria(this CivilDocument civDoc)
        {
            List<SurveyDatabase.PointGroupLandXML> pointXPropertyNames = new List<SurveyDatabase.PointGroupLandXML>();

            foreach (ObjectId ptGrpId in civDoc.PointGroups)
            {
                PointGroup ptGroup = ptGrpId.GetObject(OpenMode.ForRead, false) as PointGroup;
                var pntQuery = ptGroup.GetQuery();

                string propName = pntQuery.QueryString;

                if (string.IsNullOrEmpty(propName)) continue;

                SurveyDatabase.PointGroupLandXML landXML = new SurveyDatabase.PointGroupLandXML();
                landXML.SurveyXProperties = new List<SurveyDatabase.SurveyXProperty>();
                landXML.PointGroupName = ptGroup.Name;
                SurveyDatabase.SurveyXProperty sf = new SurveyDatabase.SurveyXProperty();
                sf.Name = ""; // group property name

                sf.Value = propName.Replace("=", "").Replace("'", "");
                landXML.SurveyXProperties.Add(sf);
                pointXPropertyNames.Add(landXML);
            }

            return pointXPropertyNames;
        }
    }
}
