/*
 * Turns point geometries from a shapefile into Civil 3D COGO points or plain AutoCAD points,
 * styled either by the lowest-priority-value point setting whose requirements the feature's
 * attributes meet, or by the command's current setting set. ProcessPoint handles one feature at a
 * time. It resolves the point's properties through GetCreateCogoPointInformation and its Get*
 * helpers, creates and logs the point, and records it in PointsCreated as an ExpandoObject holding
 * its id, its number and the feature's attributes. It may then insert a dynamic block at the
 * point. AssignPointGroups works on such records afterwards, running each point group's query over
 * them and writing the matching point numbers into the group as a range string. PointsCreated and
 * the raw-description counter are static, so their values carry over from one feature to the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using System.Linq.Dynamic.Core;
using AeccSHPImportExportApp.Blocks;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Properties;
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using OSGeo.FDO.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DBPoint = Autodesk.AutoCAD.DatabaseServices.DBPoint;
using StringExtensions = AeccSHPImportExportApp.Extensions.StringExtensions;

namespace AeccSHPImportExportApp.Creators
{
    /// <summary>
    /// Creates one point per call to ProcessPoint; every member is static, so state shared between
    /// features lives in static members.
    /// </summary>
    public class CreatorsCogoPoint : CreatorsBase
    {
        /// <summary>
        /// Dictionary key under which AddCreatedPoint stores the new point's ObjectId in each
        /// record.
        /// </summary>
        public static readonly string PointObjId = "C16A7976-1062-4337-9694-11DF34D02DFF";
        /// <summary>
        /// Dictionary key under which AddCreatedPoint stores the point number; AssignPointGroups
        /// reads it back through a dynamic member with exactly this text, so both must stay
        /// identical.
        /// </summary>
        public static readonly string PointNumber = "PointNumberD94BBC098B1C4F0898A8F6AB63E7ABA3";

        /// <summary>
        /// Grows with every point created and is created lazily by AddCreatedPoint; nothing in this
        /// class clears it.
        /// </summary>
        public static List<ExpandoObject> PointsCreated { get; set; }

        /// <summary>
        /// Builds one point for one shapefile feature and returns its ObjectId. propSetInfoToAssign
        /// collects property-set information from every matching setting, not only the chosen one,
        /// so the caller sees more entries after the call.
        /// </summary>
        public static ObjectId ProcessPoint(IGeometry geometry, AllSettings cmdSettings,
            PointSettings fileCogoPtSettings, List<SHPAttribute> featureAttributes,
            ref List<PropertySetInformation> propSetInfoToAssign, int shpId, string shpFileName,
            QueryObjectBuilder queryObjBuilder)
        {
            var civDoc = CivilApplication.ActiveDocument;
            // The cast assumes the geometry is a point; any other geometry makes the cast yield
            // null, and Position then throws.
            var shpPoint = geometry as IPoint;
            var shpPosition = shpPoint.Position;

            // CheckForNaN handles the Z value, which can be NaN for shapes without elevation, so a
            // NaN Z does not go straight into the drawing.
            var ptLocation = new Point3d(shpPosition.X, shpPosition.Y, shpPosition.Z.CheckForNaN());

            var cogoPtProps = new CogoPointProperties();

            // Returns null when defaults are used, and the dynamic-block step below is then
            // skipped.
            var pointSetting =
                GetCreateCogoPointInformation(cmdSettings, featureAttributes, fileCogoPtSettings, ref cogoPtProps,
                    ref propSetInfoToAssign);

            var ptObjId = ObjectId.Null;
            CogoPoint cogoPt = null;
            object dynamicCogoPt = null;

            // A plain drawing point has no point number, so its record gets int.MinValue;
            // AssignPointGroups excludes it because it only takes numbers above zero.
            if (cogoPtProps.ShouldCreateAcadPoint)
            {
                ptObjId = CreatePoint(ptLocation, cogoPtProps.LayerName);

                // The extra true argument also opens the point when its layer is locked.
                var acadPt = ptObjId.GetObject(OpenMode.ForWrite, false, true) as DBPoint;
                cogoPtProps.ApplyPropertiesToPoint(acadPt);

                Logger.AddPtLogInfo(ptObjId.Handle.ToString(), "AcadPoint", cogoPtProps.LayerName,
                    string.Join(",", cogoPtProps.PointGroupNames), cogoPtProps.SettingName, shpId, shpFileName,
                    "AcadPoint");
                CreatorsBase.WriteFileName(acadPt, shpFileName);

                dynamicCogoPt = AddCreatedPoint(featureAttributes, ptObjId, int.MinValue);
            }
            else
            {
                // The COGO point is added at the raw shapefile location; elevation zeroing, name,
                // number and styles are applied afterwards by ApplyPropertiesToPoint.
                ptObjId = civDoc.CogoPoints.Add(ptLocation, false);
                cogoPt = ptObjId.GetObject(OpenMode.ForWrite) as CogoPoint;

                cogoPtProps.ApplyPropertiesToPoint(cogoPt, cmdSettings.ExistingPointNames);

                Logger.AddPtLogInfo(cogoPt.Handle.ToString(), cogoPtProps.PointLabelStyleName, cogoPt.Layer,
                    string.Join(",", cogoPtProps.PointGroupNames), cogoPtProps.SettingName, shpId, shpFileName,
                    cogoPtProps.PointStyleName);
                CreatorsBase.WriteFileName(cogoPt, shpFileName);

                // The record stores the COGO point's actual number, read after the properties are
                // applied, so it reflects any number set from the attributes.
                dynamicCogoPt = AddCreatedPoint(featureAttributes, cogoPt.ObjectId,
                    (int) cogoPt.PointNumber);
            }

            // A COGO point places the block at its final Location, which can differ from
            // ptLocation once properties such as zero elevation have been applied.
            if (pointSetting != null && pointSetting.ShouldCreateDynamicBlock)
                CheckForAddDynamicBlock(pointSetting, cogoPtProps, dynamicCogoPt,
                    cogoPt != null ? cogoPt.Location : ptLocation, queryObjBuilder);
            return ptObjId;
        }

        /// <summary>
        /// Fills cogoPtProps and returns the winning setting, or null when no setting matched.
        /// Example: with settings A (priority 2) and B (priority 1) both matching, B names and
        /// styles the point, while the property-set info of both is appended.
        /// </summary>
        private static PointSetting GetCreateCogoPointInformation(AllSettings cmdSettings,
            List<SHPAttribute> featureAttributes, PointSettings fileCogoPtSettings, ref CogoPointProperties cogoPtProps,
            ref List<PropertySetInformation> propSetInfoToAssign)
        {
            var civDoc = CivilApplication.ActiveDocument;
            PointSetting ptSetting = null;
            // With no settings, or none that match, UseDefaults keeps whatever value
            // CogoPointProperties starts with, and the default branch below decides the outcome.
            if (fileCogoPtSettings.CogoPointSettings.Count() > 0)
            {
                var cogoPtSettingLst = fileCogoPtSettings.CogoPointSettings
                    .Where(f => f.MeetsRequirements(featureAttributes, f.IdName, f.IdsFound))
                    .OrderBy(f => f.Priority).ToList();
                if (cogoPtSettingLst.Count > 0)
                {
                    cogoPtProps.UseDefaults = false;
                    cogoPtProps.SettingName = cogoPtSettingLst.First().Name;
                    ptSetting = cogoPtSettingLst.First();
                    foreach (var info in cogoPtSettingLst.Select(p => p.PropSetInfo))
                        propSetInfoToAssign.AddRange(info);

                    // Zero elevation applies unconditionally when the attribute is "*" or empty;
                    // otherwise the first attribute with that exact name decides, and if no
                    // attribute has that name the flag is left unchanged.
                    if (ptSetting.IsZeroElevation)
                        if (ptSetting.ZeroElevationAttribute == "*" ||
                            string.IsNullOrEmpty(ptSetting.ZeroElevationAttribute))
                            cogoPtProps.SetElevationToZero = true;
                        else
                        {
                            var attName = ptSetting.ZeroElevationAttribute;

                            for (var i = 0; i < featureAttributes.Count; i++)
                                if (featureAttributes[i].AttributeName == attName)
                                {
                                    cogoPtProps.SetElevationToZero = featureAttributes[i].IsAttributeTrue();
                                    break;
                                }
                        }

                    cogoPtProps.ShouldCreateAcadPoint = ptSetting.ShouldCreateAcadPoint;
                }
            }

            // The default branch copies group, style, label style and layer from the current
            // setting set and skips every per-setting Get* helper.
            if (cogoPtProps.UseDefaults)
            {
                // NoPointGroup is a sentinel meaning no group, so no group id is added for it.
                if (!string.IsNullOrEmpty(cmdSettings.CurrentSettingSet.PointGroupName) &&
                    cmdSettings.CurrentSettingSet.PointGroupName != AllSettings.NoPointGroup)
                {
                    var ptGroupId = AllSettings.DwgSettings.GetPointGroupObjId(cmdSettings.CurrentSettingSet.PointGroupName);
                    cogoPtProps.PointGroupObjIds.Add(ptGroupId);
                    cogoPtProps.PointGroupNames.Add(cmdSettings.CurrentSettingSet.PointGroupName);
                }

                cogoPtProps.PointStyleObjId =
                    AllSettings.DwgSettings.GetPointStyleObjId(cmdSettings.CurrentSettingSet.PointStyleName);
                cogoPtProps.PointStyleName = cmdSettings.CurrentSettingSet.PointStyleName;

                cogoPtProps.PointLabelStyleObjId =
                    AllSettings.DwgSettings.GetPointLabelStyleObjId(cmdSettings.CurrentSettingSet.PointLabelStyleName);
                cogoPtProps.PointLabelStyleName = cmdSettings.CurrentSettingSet.PointLabelStyleName;

                cogoPtProps.LayerName = cmdSettings.CurrentSettingSet.PointLayerName;
                cogoPtProps.SettingName = "Default";
                cogoPtProps.SetElevationToZero = false;
                cogoPtProps.RawDescription = "";

                return null;
            }

            // Order matters here. The key set and key name must be resolved before
            // GetDescriptionKey looks the key up. GetRawDescription and GetNameFormat substitute
            // RawDescriptionKeyValue, so they must run after the key is applied. GetNameFormat
            // also substitutes PointStyleName, so it must run after GetPointStyle.
            GetDescriptionKeySet(featureAttributes, cogoPtProps, ptSetting);
            GetDescriptionKeyName(featureAttributes, cogoPtProps, ptSetting);
            GetDescriptionKey(cogoPtProps, civDoc);
            GetRawDescription(featureAttributes, cogoPtProps, ptSetting);
            GetPointNumber(featureAttributes, cogoPtProps, ptSetting);
            GetLayerName(cmdSettings, cogoPtProps, ptSetting);
            GetPointStyle(cmdSettings, featureAttributes, cogoPtProps, ptSetting);
            GetNameFormat(featureAttributes, cogoPtProps, ptSetting, cmdSettings.ExistingPointNames);
            GetLabelStyle(featureAttributes, cogoPtProps, ptSetting);

            return ptSetting;
        }

        //Need to ensure that the queries are done BEFORE the NameFormat
        private static void GetDescriptionKeySet(List<SHPAttribute> featureAttributes,
            CogoPointProperties cogoPtProps, PointSetting ptSetting)
        {
            // Attribute placeholders in the set name are expanded per feature, so one setting can
            // resolve to different key sets; an unset name becomes an empty string rather than
            // staying null.
            if (!string.IsNullOrEmpty(ptSetting.DescriptionKeySetName))
                cogoPtProps.DescriptionKeySetName =
                    ptSetting.DescriptionKeySetName.ReplaceAttributes(featureAttributes);
            else
                cogoPtProps.DescriptionKeySetName = "";
        }

        private static void GetDescriptionKeyName(List<SHPAttribute> featureAttributes,
            CogoPointProperties cogoPtProps, PointSetting ptSetting)
        {
            // When no key name is configured, UseDescriptionKey and DescriptionKeyName are left as
            // they were, and GetDescriptionKey then does nothing.
            if (!string.IsNullOrEmpty(ptSetting.DescriptionKeyName))
            {
                cogoPtProps.UseDescriptionKey = true;
                cogoPtProps.DescriptionKeyName = ptSetting.DescriptionKeyName.ReplaceAttributes(featureAttributes);
            }
        }

        private static void GetDescriptionKey(CogoPointProperties cogoPtProps, CivilDocument civDoc)
        {
            try
            {
                // A failed lookup is logged with the key name and not rethrown, so the point is
                // still created, just without the key's settings.
                if (!string.IsNullOrEmpty(cogoPtProps.DescriptionKeyName))
                {
                    var ptDescriptionKey =
                        civDoc.GetPointDescriptionKey(cogoPtProps.DescriptionKeySetName,
                            cogoPtProps.DescriptionKeyName);
                    if (ptDescriptionKey != null)
                        cogoPtProps.ApplyDescriptionKeySettings(ptDescriptionKey);
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorMessage("GetDescriptionKey: ", ex.Message, cogoPtProps.DescriptionKeyName);
            }
        }

        private static void GetLabelStyle(List<SHPAttribute> featureAttributes, CogoPointProperties cogoPtProps,
            PointSetting ptSetting)
        {
            // Without a label style in the setting there is no fallback here; the label style
            // stays whatever cogoPtProps already held.
            if (!string.IsNullOrEmpty(ptSetting.LabelStyleName))
            {
                var lblStyleName = ptSetting.LabelStyleName.ReplaceAttributes(featureAttributes);

                cogoPtProps.PointLabelStyleObjId = AllSettings.GetPointLabelStyle(lblStyleName);
                cogoPtProps.PointLabelStyleName = lblStyleName;
            }
        }

        private static void GetPointStyle(AllSettings cmdSettings, List<SHPAttribute> attList,
            CogoPointProperties cogoPtProps, PointSetting ptSetting)
        {
            // An explicit style name, after attribute expansion, wins; the current setting set's
            // style is used only if a description key or earlier step left the style name empty.
            if (!string.IsNullOrEmpty(ptSetting.StyleName))
            {
                var styleName = ptSetting.StyleName.ReplaceAttributes(attList);

                cogoPtProps.PointStyleObjId = cmdSettings.GetPointStyle(styleName);
                cogoPtProps.PointStyleName = styleName;
            }
            else
            {
                if (string.IsNullOrEmpty(cogoPtProps.PointStyleName))
                {
                    cogoPtProps.PointStyleObjId =
                        AllSettings.DwgSettings.GetPointStyleObjId(cmdSettings.CurrentSettingSet.PointStyleName);
                    cogoPtProps.PointStyleName = cmdSettings.CurrentSettingSet.PointStyleName;
                }
            }
        }

        private static void GetNameFormat(List<SHPAttribute> featureAttributes, CogoPointProperties cogoPtProps,
            PointSetting ptSetting, List<string> existingNames)
        {
            //Name
            if (!string.IsNullOrEmpty(ptSetting.NameFormat))
            {
                // Placeholders are replaced in this order: the description-key token, then the
                // style-name token, then attribute values. Only then does GetNextAvailableName
                // turn the result into a name checked against existingNames.
                cogoPtProps.PointName = ptSetting.NameFormat;

                if (cogoPtProps.PointName.Contains("{UseDescriptionKeySet}"))
                    cogoPtProps.PointName = cogoPtProps.PointName.Replace("{UseDescriptionKeySet}",
                        cogoPtProps.RawDescriptionKeyValue);

                // ReSharper disable once StringLiteralTypo
                if (cogoPtProps.PointName.Contains("<[Style Name]>"))
                    // ReSharper disable once StringLiteralTypo
                    cogoPtProps.PointName = cogoPtProps.PointName.Replace("<[Style Name]>", cogoPtProps.PointStyleName);

                cogoPtProps.PointName = cogoPtProps.PointName.ReplaceAttributes(featureAttributes);
                cogoPtProps.PointName = ptSetting.GetNextAvailableName(existingNames, featureAttributes, cogoPtProps.PointName);
            }
        }

        private static void GetLayerName(AllSettings cmdSettings, CogoPointProperties cogoPtProps,
            PointSetting ptSetting)
        {
            // The setting's layer name is used literally, without attribute expansion, unlike the
            // style and description fields; the current set's layer is only a fallback when
            // nothing filled LayerName earlier.
            if (!string.IsNullOrEmpty(ptSetting.LayerName))
                cogoPtProps.LayerName = ptSetting.LayerName;
            else
            {
                if (string.IsNullOrEmpty(cogoPtProps.LayerName))
                    cogoPtProps.LayerName = cmdSettings.CurrentSettingSet.PointLayerName;
            }
        }

        private static void GetPointNumber(List<SHPAttribute> attList, CogoPointProperties cogoPtProps,
            PointSetting ptSetting)
        {
            // Only applies when a format is given; otherwise the point number comes from whatever
            // ApplyPropertiesToPoint does with an unset PointNumber.
            if (!string.IsNullOrEmpty(ptSetting.PointNumberFormat))
                cogoPtProps.PointNumber =
                    ptSetting.PointNumberFormat.GetPointNumberFromAttributes(attList);
        }

        private static void GetRawDescription(List<SHPAttribute> featureAttributes, CogoPointProperties cogoPtProps,
            PointSetting ptSetting)
        {
            //Raw Description
            if (!string.IsNullOrEmpty(ptSetting.RawDescriptionFormat))
            {
                // Builds the description from the format: key tokens first, then attributes, then
                // an optional counter token.
                cogoPtProps.RawDescription = ptSetting.RawDescriptionFormat;
                if (ptSetting.RawDescriptionFormat.Contains("{UseDescriptionKeySet}"))
                    cogoPtProps.RawDescription = cogoPtProps.RawDescription.Replace("{UseDescriptionKeySet}",
                        cogoPtProps.RawDescriptionKeyValue);

                // The check looks for the text without braces, but the replacement only affects
                // the braced form {DK:DescriptionKey}.
                if (ptSetting.RawDescriptionFormat.Contains("DK:DescriptionKey"))
                    cogoPtProps.RawDescription = cogoPtProps.RawDescription.Replace("{DK:DescriptionKey}",
                        cogoPtProps.RawDescriptionKeyValue);

                cogoPtProps.RawDescription =
                    cogoPtProps.RawDescription.ReplaceAttributes(featureAttributes);
                // GetNextCounterString returns the counter token found in the description, or
                // empty when there is none. Every occurrence of that token gets the same number.
                // Example: with the counter at 5, the token becomes "5" and the counter moves to 6
                // for the next point that uses one.
                var nextCount =
                    cogoPtProps.RawDescription.GetNextCounterString();
                if (!string.IsNullOrEmpty(nextCount))
                {
                    cogoPtProps.RawDescription = cogoPtProps.RawDescription.Replace(nextCount,
                        RawDescriptionNextCounter.ToString("0"));
                    RawDescriptionNextCounter++;
                }
            }
        }

        /// <summary>
        /// Produces the record used later by point-group and dynamic-block queries: the two
        /// reserved keys plus one entry per feature attribute.
        /// </summary>
        private static dynamic AddCreatedPoint(List<SHPAttribute> featureAttributes, ObjectId ptObjId, int ptNum)
        {
            if (PointsCreated == null)
                PointsCreated = new List<ExpandoObject>();

            dynamic createdPoint = new ExpandoObject();
            var createdDict = (IDictionary<string, object>) createdPoint;
            createdDict.Add(PointObjId, ptObjId);
            createdDict.Add(PointNumber, ptNum);

            // IDictionary.Add throws on a key that is already present, so two attributes with the
            // same name, or one named like a reserved key, make this call fail.
            foreach (var attr in featureAttributes) createdDict.Add(attr.AttributeName, attr.AttributeValue);

            PointsCreated.Add(createdPoint);

            return createdPoint;
        }

        /// <summary>
        /// Runs every point-group setting over the created-point records inside one transaction.
        /// Each setting has its own try/catch, so one bad query is logged and the rest still run
        /// before the commit.
        /// </summary>
        public static void AssignPointGroups(AllSettings cmdSettings, IList ptList)
        {
            var db = Application.DocumentManager.MdiActiveDocument.Database;
            try
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var civDoc = CivilApplication.ActiveDocument;
                    foreach (var ptGrpSetting in cmdSettings.CogoPtSettings.PointGroupSettings)
                        try
                        {
                            // "*" adds every record's number to the group; existing group numbers
                            // are kept and merged with the new ones.
                            if (ptGrpSetting.Query == "*")
                            {
                                var ptGrpId = civDoc.GetPointGroupByName(ptGrpSetting.PointGroupName);

                                var ptGrp = tr.GetObject(ptGrpId, OpenMode.ForWrite) as PointGroup;
                                var ptNumbers = new List<uint>();
                                ptNumbers = ptGrp.GetPointNumbers().ToList();

                                foreach (dynamic pt in ptList)
                                {
                                    // The member name must match the dynamic property the query
                                    // objects expose for the point number. Points created as plain
                                    // drawing points carry int.MinValue as their number, which is
                                    // skipped here because the number is compared before the cast.
                                    if (pt.PointNumberD94BBC098B1C4F0898A8F6AB63E7ABA3 > 0)
                                        ptNumbers.Add((uint) pt.PointNumberD94BBC098B1C4F0898A8F6AB63E7ABA3);
                                }

                                // If both the group and the records give no positive numbers, the
                                // list is empty and RangeParser throws on its first index; the
                                // per-setting catch logs it.
                                var ptStr = PointListToQueryString(ptNumbers);

                                var query = new StandardPointGroupQuery {IncludeNumbers = ptStr};
                                ptGrp.SetQuery(query);
                            }
                            else
                            {
                                // Single quotes in the setting's query become double quotes,
                                // because System.Linq.Dynamic string literals are written in
                                // double quotes.
                                var filter = ptGrpSetting.LinqQuery.Replace("'", "\"");
                                var matches = ptList.AsQueryable().Where(filter);
                                // Only groups with at least one matching record are opened and
                                // given a new query; the others are not touched.
                                if (matches.Count() > 0)
                                {
                                    var ptGrpId = civDoc.GetPointGroupByName(ptGrpSetting.PointGroupName);
                                    var ptGrp = tr.GetObject(ptGrpId, OpenMode.ForWrite) as PointGroup;
                                    var ptNumbers = new List<uint>();
                                    ptNumbers = ptGrp.GetPointNumbers().ToList();

                                    foreach (dynamic pt in matches)
                                    {
                                        if (pt.PointNumberD94BBC098B1C4F0898A8F6AB63E7ABA3 > 0)
                                            ptNumbers.Add((uint) pt.PointNumberD94BBC098B1C4F0898A8F6AB63E7ABA3);
                                    }

                                    var ptStr = PointListToQueryString(ptNumbers);

                                    // IncludeNumbers replaces the group's earlier query, which is
                                    // why the existing numbers are read and merged first.
                                    var query = new StandardPointGroupQuery {IncludeNumbers = ptStr};
                                    ptGrp.SetQuery(query);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.AddErrorMessage("GetPointGroups", ex.Message, "");
                        }

                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.AddErrorMessage("GetPointGroups", ex.Message, "");
            }
        }

        //ranges
        private static string ListToString(List<uint> numbers)
        {
            numbers.Sort();
            var ranges = numbers.Select((n, i) => new {number = n, group = n - i})
                .GroupBy(n => n.group)
                .Select(g =>
                {
                    if (g.Count() < 3)
                        return string.Join(", ", g.Select(x => x.number));
                    return g.First().number + "-" + g.Last().number;
                }).ToList();
            return string.Join(", ", ranges);
        }

        private static string PointListToQueryString(List<uint> pointList)
        {
            // Joins the range strings with commas, skipping a string only when it equals the one
            // just before. Example: [3,4,5,9] becomes "3-5,9-9".
            var pointRanges = RangeParser(pointList);
            var pointStr = "";
            var prevPoint = "";
            foreach (var pt in pointRanges)
            {
                if (pt != prevPoint)
                {
                    pointStr += string.Format("{0},", pt);
                    prevPoint = pt;
                }
            }

            // Drops the trailing comma left by the loop.
            pointStr = pointStr.Substring(0, pointStr.Length - 1);
            return pointStr;
        }

        /// <summary>
        /// Sorts the caller's list in place and splits it into runs of consecutive numbers. The
        /// list must be non-empty, because the first element is read by index.
        /// </summary>
        private static List<string> RangeParser(List<uint> pointList)
        {
            pointList.Sort();
            var first = pointList[0];
            // Starting last one below first makes the first element extend the run; for 0 the
            // unsigned subtraction wraps and last + 1 wraps back to 0, so the same holds.
            var last = first - 1;
            var rangePointStr = new List<string>();

            // Example for [3,4,5,9]: 3, 4 and 5 extend last to 5. At 9 the run "3-5" is written
            // and a new run starts at 9.
            foreach (var pt in pointList)
                //point mode
                if (pt == last + 1)
                {
                    last = pt;
                }

                //range mode
                else
                {
                    //add either range or number to rangeStr
                    if (first != last)
                        rangePointStr.Add(string.Format("{0}-{1}", first, last));
                    else
                        rangePointStr.Add(string.Format("{0}", first));
                    first = pt;
                    last = pt;
                }

            rangePointStr.Add(string.Format("{0}-{1}", first, last));
            return rangePointStr;
        }

        /// <summary>
        /// Creates a DBPoint in model space on the named layer and commits its own transaction, so
        /// the point exists in the database before the caller opens it.
        /// </summary>
        private static ObjectId CreatePoint(Point3d pt, string layerName)
        {
            var objId = ObjectId.Null;
            var acDoc = Application.DocumentManager.MdiActiveDocument;
            var acCurDb = acDoc.Database;
            using (var trans = acDoc.TransactionManager.StartTransaction())
            {
                using (var acPoint = new DBPoint(pt))
                {
                    acPoint.LayerId = acCurDb.GetLayerObjId(layerName);
                    var acBlkTbl = trans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    var acBlkTblRec =
                        trans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as
                            BlockTableRecord;
                    acBlkTblRec.AppendEntity(acPoint);
                    trans.AddNewlyCreatedDBObject(acPoint, true);
                    objId = acPoint.ObjectId;
                }

                trans.Commit();
            }

            return objId;
        }

        private static void CheckForAddDynamicBlock(PointSetting ptSetting, CogoPointProperties cogoPtProps,
            dynamic dynamicCogoPt, Point3d ptLocation, QueryObjectBuilder queryObjBuilder)
        {
            var propertiesList = new List<ExpandoObject>();
            propertiesList.Add(dynamicCogoPt);

            // Settings are checked in order and the first one that applies inserts its block; the
            // break stops any further block for this point.
            foreach (var dynBlkSetting in ptSetting.DynBlockSettings.DynBlockSettings)
                if (!string.IsNullOrEmpty(dynBlkSetting.Query))
                {
                    if (dynBlkSetting.Query == "*")
                    {
                        AddDynamicBlock(dynBlkSetting, cogoPtProps, ptLocation, dynamicCogoPt);
                        break;
                    }

                    // A query that fails to parse or evaluate is logged with its text, and the
                    // loop goes on to the next setting.
                    try
                    {
                        var filter = dynBlkSetting.LinqQuery.Replace("'", "\"").Trim();
                        // The filter runs over the builder's whole object list with this point's
                        // object appended, so a match on any object in that list counts as a
                        // match.
                        var queryObj = QueryObjectBuilder.CreateQueryObject(queryObjBuilder, dynamicCogoPt);
                        var objectList = queryObjBuilder.GetObjectList();
                        objectList.Add(queryObj);
                        if (objectList.AsQueryable().Where(filter).Count() > 0)
                        {
                            AddDynamicBlock(dynBlkSetting, cogoPtProps, ptLocation, dynamicCogoPt);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.AddErrorMessage("CheckForAddDynamicBlock: ", ex.Message, dynBlkSetting.Query);
                    }
                }
        }

        /// <summary>
        /// Opens its own transaction. When the block definition cannot be found or imported,
        /// nothing is inserted but the transaction still commits; errors go to C3DRUtilities, not
        /// the Logger.
        /// </summary>
        private static void AddDynamicBlock(DynamicBlockSetting dynBlkSetting, CogoPointProperties cogoPtProps,
            Point3d ptLocation, ExpandoObject ptInfo)
        {
            try
            {
                var acCurDb =Application.DocumentManager.MdiActiveDocument.Database;
                using (var tr = acCurDb.TransactionManager.StartTransaction())
                {
                    var blkRecId = ObjectId.Null;
                    var acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    blkRecId = GetBlockRecordObjectId(dynBlkSetting, acBlkTbl);
                    if (!blkRecId.IsNull) InsertBlockReference(dynBlkSetting, ref ptLocation, ptInfo, tr, ref blkRecId);
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                C3DRUtilities.WriteErrorMessage("AddDynamicBlock", ex.Message);
            }
        }

        /// <summary>
        /// Returns the block definition's id, importing it from BlockPath first when the drawing
        /// lacks it. A missing path, a missing file or a failed import all return ObjectId.Null.
        /// </summary>
        private static ObjectId GetBlockRecordObjectId(DynamicBlockSetting dynBlkSetting, BlockTable acBlkTbl)
        {
            var blkRecId = ObjectId.Null;

            var blockExists = false;
            if (!acBlkTbl.Has(dynBlkSetting.DynBlockMappingsInfo.BlockName))
            {
                // get block path

                if (string.IsNullOrEmpty(dynBlkSetting.DynBlockMappingsInfo.BlockPath))
                {
                    Logger.AddErrorMessage("AddDynamicBlock", "Block path not set",
                        dynBlkSetting.DynBlockMappingsInfo.BlockName);
                    return ObjectId.Null;
                }

                if (!File.Exists(dynBlkSetting.DynBlockMappingsInfo.BlockPath))
                {
                    Logger.AddErrorMessage("AddDynamicBlock", "Block not found", dynBlkSetting.DynBlockMappingsInfo.BlockPath);
                    return ObjectId.Null;
                }

                // import the file

                if (dynBlkSetting.InsertBlockIntoDWG())
                    blockExists = true;

            }
            else
            {
                blockExists = true;
            }

            if (blockExists)
                blkRecId = acBlkTbl[dynBlkSetting.DynBlockMappingsInfo.BlockName];

            return blkRecId;
        }

        private static void InsertBlockReference(DynamicBlockSetting dynBlkSetting, ref Point3d ptLocation,
            ExpandoObject ptInfo, Transaction tr, ref ObjectId blkRecId)
        {
            var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            // CANNOSCALE's Scale is paper units over drawing units. Example: at 1:50 it is 0.02,
            // so annoScale is 50.
            var annoScale = 1.0 / acCurDb.Cannoscale.Scale;

            var acBlkTbl = tr.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
            // The reference goes into the current space, unlike CreatePoint, which always uses
            // model space.
            using (var acBlkRef = new BlockReference(ptLocation, blkRecId))
            {
                // This branch is taken when the definition is annotative, and it adds the
                // current scale context. Otherwise the reference is scaled by annoScale.
                if (acBlkTbl[dynBlkSetting.DynBlockMappingsInfo.BlockName].GetObject(OpenMode.ForRead) is
                        BlockTableRecord blkDef && blkDef.Annotative == AnnotativeStates.True)
                {
                    var scaleList = acCurDb.ObjectContextManager.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    acBlkRef.AddContext(scaleList.CurrentContext);
                }
                else
                {
                    acBlkRef.ScaleFactors = new Scale3d(annoScale);
                }

                var acCurSpaceBlkTblRec =
                    tr.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                acCurSpaceBlkTblRec.AppendEntity(acBlkRef);
                tr.AddNewlyCreatedDBObject(acBlkRef, true);
                // Attributes are added before the mappings run, so attribute mappings have
                // definitions to write into.
                var blkRec = blkRecId.GetObject(OpenMode.ForRead) as BlockTableRecord;
                var btrInfo = new Attributes(blkRecId);
                acBlkRef.AddAttributes(tr, blkRec, btrInfo);

                // annoScale is passed as the default scale even for annotative blocks, but it only
                // changes the reference when a scale mapping is found.
                ProcessDynBlockMappings(dynBlkSetting, ptInfo, annoScale, acBlkRef, btrInfo);
            }
        }


        /// <summary>
        /// Applies each mapping from the point record to the block: attribute text, dynamic
        /// properties, and scale or rotation, which are collected first and set after the loop.
        /// </summary>
        private static void ProcessDynBlockMappings(DynamicBlockSetting dynBlkSetting, ExpandoObject ptInfo,
            double scale, BlockReference acBlkRef, Attributes atts)
        {
            var scaleX = scale;
            var foundScaleX = false;
            var scaleY = scale;
            var foundScaleY = false;
            var scaleZ = scale;
            var foundScaleZ = false;
            var rotation = 0.0;
            var foundRotation = false;

            // replace block mapping info - attributes and dynamic blocks
            foreach (var mapping in dynBlkSetting.DynBlockMappingsInfo.DynBlockMappings)
            {
                if (mapping.Value == null) continue; //no value then no need to worry

                switch (mapping.DynSettingType)
                {
                    case DynamicSettingType.Attribute:
                    {
                        var mapValue = "";
                        // continue moves to the next mapping when the record has no usable value,
                        // leaving the attribute's default text.
                        if (!mapping.TryGetString(ptInfo, out mapValue)) continue;
                        atts.SetAttValue(mapping.AttributeName, mapValue);
                        break;
                    }
                    case DynamicSettingType.DynamicBlockProperty:
                    {
                        acBlkRef.UpdateDynamicBlockProperty(mapping.AttributeName, ptInfo, mapping);
                        break;
                    }
                    case DynamicSettingType.BlockProperty:
                    {
                        // Scale and rotation are matched against resource strings, so a mapping
                        // name that matches none of them does nothing.
                        if (mapping.AttributeName == Resources.Scale_X)
                        {
                            // The out variable is overwritten even when the lookup fails; the
                            // found flag is what ApplyFoundScale relies on to restore that axis.
                            foundScaleX = mapping.TryGetDouble(ptInfo, out scaleX);
                        }
                        else if (mapping.AttributeName == Resources.Scale_Y)
                        {
                            foundScaleY = mapping.TryGetDouble(ptInfo, out scaleY);
                        }

                        else if (mapping.AttributeName == Resources.Scale_Z)
                        {
                            foundScaleZ = mapping.TryGetDouble(ptInfo, out scaleZ);
                        }
                        else if (mapping.AttributeName == Resources.Rotation)
                        {
                            foundRotation = mapping.TryGetDouble(ptInfo, out rotation);
                        }

                        break;
                    }
                }
            }

            ApplyFoundScale(acBlkRef, ref scaleX, foundScaleX, ref scaleY, foundScaleY, ref scaleZ, foundScaleZ);
            // Rotation mappings are read in degrees and converted to radians, the unit
            // BlockReference.Rotation uses.
            if (foundRotation) acBlkRef.Rotation = (rotation.DegreeToRadians());

        }

        /// <summary>
        /// If no axis was mapped, the factors set at insertion stay. Otherwise unmapped axes keep
        /// their current factors. Example: only X mapped to 2 after inserting at 50 gives (2, 50,
        /// 50).
        /// </summary>
        private static void ApplyFoundScale(BlockReference acBlkRef, ref double scaleX, bool foundScaleX, ref double scaleY, bool foundScaleY, ref double scaleZ,
            bool foundScaleZ)
        {
            if (foundScaleX | foundScaleY | foundScaleZ)
            {
                if (!foundScaleX) scaleX = acBlkRef.ScaleFactors.X;
                if (!foundScaleY) scaleY = acBlkRef.ScaleFactors.Y;
                if (!foundScaleZ) scaleZ = acBlkRef.ScaleFactors.Z;

                acBlkRef.ScaleFactors = new Scale3d(scaleX, scaleY, scaleZ);
            }
        }
    }
}
