/*
 * Creates AutoCAD property sets on drawing objects made from shapefile attributes, and reads them
 * back. SetProperties(ObjectId, ...) groups the requested sets by name and merges their attribute
 * names. It then calls the DBObject overload, which finds or creates the definition through
 * GetPropertySetDefinition and MakePropertySet, attaches it, and writes each attribute through
 * SetValuesFromPropertySetByName. SetValuesFromPropertySetByName converts each value to the
 * property's data type and adds any missing property to the definition first. SetSHPFileProperties
 * fills a fixed set with file details, and GetProperties and GetProperty read values back. The
 * helpers share the active document's database and mostly open their own transactions. Calls that
 * use ObjectId.GetObject directly depend on a transaction the caller has already started.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.Utilities;
using Autodesk.Aec.PropertyData;

namespace AeccSHPImportExportApp.PropertySets
{
    /// <summary>
    /// Static helpers for defining, attaching, writing and reading property sets on Civil 3D and
    /// AutoCAD objects.
    /// </summary>
    public class PropertySetTools
    {
        /// <summary>
        /// Name of the property set that SetSHPFileProperties fills; the five names below are its
        /// properties.
        /// </summary>
        public const string ShapeFileInformationPropertySetName = "ShapeFileInformation";
        public const string ImportEventNamePropertyName = "ImportEventName";
        public const string SHPFileNamePropertyName = "SHPFileName";
        public const string SHPFileDatePropertyName = "SHPFileDate";
        public const string ImportDatePropertyName = "ImportDate";
        public const string SHPFilePathPropertyName = "SHPFilePath";


        /// <summary>
        /// Opens the object for write, even on a locked layer. The grouping step needs a
        /// transaction already open on the database. bFlag is passed through to MakePropertySet,
        /// where it chooses which type field of SHPAttribute becomes the column type.
        /// </summary>
        public static void SetProperties(ObjectId objId, List<SHPAttribute> atts, List<PropertySetInformation> propSetInfo, DataSetObjType objType, string shpFileName, bool bFlag = false)
        {
            var thisObj = objId.GetObject(OpenMode.ForWrite, false, true);

            var groupedByPropSetName = propSetInfo
                .GroupBy(p => p.PropertySetName)
                .Select(g => new
                {
                    propSetName = g.Key,
                    propSetInfoList = g.ToList()
                })
                .ToList();

            // Check for the list is empty
            if (groupedByPropSetName.Count == 0)
            {
                // With no set information, the shapefile name becomes the property-set name, and a
                // null name list means every attribute is written. Object types other than
                // CogoPoint and FeatureLine, such as Both, get nothing. bFlag is not passed on
                // here, so it stays false.
                switch (objType)
                {
                    case DataSetObjType.CogoPoint:
                        SetProperties(thisObj, atts, shpFileName, null, objType);
                        break;
                    case DataSetObjType.FeatureLine:
                        SetProperties(thisObj, atts, shpFileName, null, objType);
                        break;
                }
                return;
            }
            foreach (var g in groupedByPropSetName)
            {
                // Joins the attribute names of every entry that shares this set name and removes
                // duplicates. For example, entries [A,B] and [B,C] for one set give [A,B,C].
                List<string> attNames = new List<string>();
                foreach (var j in g.propSetInfoList)
                {
                    attNames.AddRange(j.AttributeNames);
                }
                var distinctNames = attNames.Distinct().ToList();

                SetProperties(thisObj, atts, g.propSetName, distinctNames, objType, bFlag);
            }
        }

        /// <summary>
        /// Does nothing when atts is null or no definition can be found or made. A newly created
        /// definition gets a column for every non-reserved attribute in atts, not only the selected
        /// names, but only selected attributes receive values.
        /// </summary>
        public static void SetProperties(DBObject obj, List<SHPAttribute> atts, string propSetName, List<string> attributeNames, DataSetObjType objType, bool bFlag=false)
        {
            if (atts == null) return;
            var psetDefId = GetPropertySetDefinition(propSetName, atts, objType, bFlag);

            if (psetDefId.IsNull) return;

            bool allAttributes;
            if (attributeNames == null)
            {
                allAttributes = true;
            }
            else
            {
                // A "*" anywhere in the list selects all attributes. For example, ["*"] and
                // ["Name","*"] both give true.
                allAttributes = attributeNames.Select(s => s)
                    .Where(s => s == "*")
                    .ToList().Count > 0;
            }
            
            // Attaching the set must come first, because SetValuesFromPropertySetByName only
            // writes into sets already attached to the object.
            PropertyDataServices.AddPropertySet(obj, psetDefId);

            foreach (var att in atts)
            {
                // Reserved names are skipped here, just as MakePropertySet never creates columns
                // for them.
                if (IsReservedName(att.AttributeName)) continue;

                // promode is "*" SelectAll Attribute names identified or if the attribute is among the selected
                if (allAttributes || attributeNames.Contains(att.AttributeName))
                {
                    if (att.AttributeValue != null)
                    {
                        // PropSetDataType is the type used if the property has to be added to an
                        // existing definition.
                        SetValuesFromPropertySetByName(propSetName, att.AttributeName, obj, att.AttributeValue, att.PropSetDataType);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one entry per attached set, keyed by its definition name. Each list holds the
        /// visible properties with their name, AEC data type and value as a string, using "" for a
        /// null value. A failure on one property is logged and that property is left out. A null
        /// object yields an empty dictionary, and the GetObject calls need an open transaction.
        /// </summary>
        public static Dictionary<string, List<SHPAttribute>> GetProperties(DBObject obj)
        {
            Dictionary<string, List<SHPAttribute>> atts = new Dictionary<string, List<SHPAttribute>>();

            if (obj == null) return atts;
            var propertySets = PropertyDataServices.GetPropertySets(obj);

            foreach (ObjectId prop in propertySets)
            {
                var attList = new List<SHPAttribute>();
                var propSet = prop.GetObject(OpenMode.ForRead) as PropertySet;
                var defId = propSet.PropertySetDefinition;
                var def = defId.GetObject(OpenMode.ForRead) as PropertySetDefinition;
                foreach (var propDef in def.Definitions)
                {
                    try
                    {
                        if (!propDef.IsVisible) continue;
                        int pid = propSet.PropertyNameToId(propDef.Name);                        
                        var propValue = propSet.GetAt(pid);
                        string value = "";
                        if(propValue!=null)
                        {
                            value = propValue.ToString();
                        }
                        var att = new SHPAttribute();
                        att.AttributeName = propDef.Name;
                        att.PropDataType = propDef.DataType;
                        att.AttributeValue = value;
                        attList.Add(att);
                    }
                    catch (System.Exception ex)
                    {
                        C3DRUtilities.WriteErrorMessage("GetProperties", ex.Message);
                    }
                }
                // Dictionary.Add throws if two attached sets report the same definition name.
                atts.Add(propSet.PropertySetDefinitionName, attList);
            }
            return atts;
        }

        /// <summary>
        /// The five attribute descriptors carry no values. They only supply the columns if the
        /// ShapeFileInformation definition has to be created, and bFlag false means each column
        /// type comes from PropSetDataType. All values are then written as Text, and a property
        /// missing from an existing definition is added during the write.
        /// </summary>
        public static void SetSHPFileProperties(ObjectId objId, string shpFileName, DateTime fileDateTime, DataSetObjType objType, string shpPath, string importEventName)
        {
            var changedAts = new List<SHPAttribute>();
            var fileNameAt = new SHPAttribute();
            fileNameAt.AttributeName = SHPFileNamePropertyName;
            fileNameAt.DataType = OSGeo.FDO.Schema.DataType.DataType_String;
            changedAts.Add(fileNameAt);

            var fileDateAt = new SHPAttribute();
            fileDateAt.AttributeName = SHPFileDatePropertyName;
            fileDateAt.DataType = OSGeo.FDO.Schema.DataType.DataType_String;
            changedAts.Add(fileDateAt);

            var importDateAt = new SHPAttribute();
            importDateAt.AttributeName = ImportDatePropertyName;
            importDateAt.DataType = OSGeo.FDO.Schema.DataType.DataType_String;
            changedAts.Add(importDateAt);

            var pathAt = new SHPAttribute();
            pathAt.AttributeName = SHPFilePathPropertyName;
            pathAt.DataType = OSGeo.FDO.Schema.DataType.DataType_String;
            changedAts.Add(pathAt);

            var importEventAt = new SHPAttribute();
            importEventAt.AttributeName = ImportEventNamePropertyName;
            importEventAt.DataType = OSGeo.FDO.Schema.DataType.DataType_String;
            changedAts.Add(importEventAt);
            

            ObjectId propSetDefId = GetPropertySetDefinition(ShapeFileInformationPropertySetName, changedAts, objType, false);
            if (propSetDefId.IsNull)
                return;
            // Opened for write even on a locked layer, which needs a transaction already open on
            // the database.
            var db = objId.GetObject(OpenMode.ForWrite, false, true);

            PropertyDataServices.AddPropertySet(db, propSetDefId);

            SetValuesFromPropertySetByName(ShapeFileInformationPropertySetName, ImportEventNamePropertyName, db, importEventName, DataType.Text);
            SetValuesFromPropertySetByName(ShapeFileInformationPropertySetName, SHPFileNamePropertyName, db, shpFileName, DataType.Text);
            
            // can get mixed up with slashes, replace with FS
            string fileDateFormatted = fileDateTime.ToString(@"MM\/dd\/yyyy HH:mm");
            // The escaped slashes force a literal "/" instead of the culture's date separator,
            // giving month/day/four-digit year and 24-hour time such as "MM/dd/yyyy HH:mm".
            SetValuesFromPropertySetByName(ShapeFileInformationPropertySetName, SHPFileDatePropertyName, db, fileDateFormatted, DataType.Text);
            // The import date is the local time at the moment of this call, not a value passed in.
            string nowDateFormatted = DateTime.Now.ToString(@"MM\/dd\/yyyy HH:mm");
            SetValuesFromPropertySetByName(ShapeFileInformationPropertySetName, ImportDatePropertyName, db, nowDateFormatted, DataType.Text);
            SetValuesFromPropertySetByName(ShapeFileInformationPropertySetName, SHPFilePathPropertyName, db, shpPath, DataType.Text);
        }


        /// <summary>
        /// Looks up the definition by name and creates it only when missing. An existing definition
        /// is returned unchanged, even if its columns or object filter differ from atts and
        /// objType.
        /// </summary>
        public static ObjectId GetPropertySetDefinition(string tableName, List<SHPAttribute> atts, DataSetObjType objType, bool bFlag = false)
        {
            ObjectId propSetDef = ObjectId.Null;
            propSetDef = GetPropertySetDefinitionIdByName(tableName);
            if (propSetDef.IsNull)
            {
                propSetDef = MakePropertySet(tableName, atts, objType, bFlag);
            }
            return propSetDef;
        }

        /// <summary>
        /// Returns ObjectId.Null when the active document has no definition with this name. The
        /// transaction only reads, and it is committed once the lookup is done.
        /// </summary>
        private static ObjectId GetPropertySetDefinitionIdByName(string psdName)
        {
            ObjectId psdId = ObjectId.Null;

            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                using (DictionaryPropertySetDefinitions dpsd = new DictionaryPropertySetDefinitions(db))
                {
                    if (dpsd.Has(psdName, t))
                    {
                        psdId = dpsd.GetAt(psdName);
                    }
                    t.Commit();
                }
            }
            return psdId;
        }



        /// <summary>
        /// Exact, case-sensitive match against six names, so "id" or "Guid" are not treated as
        /// reserved.
        /// </summary>
        private static bool IsReservedName(string sPropName)
        {
            if (sPropName == "Id")
            {
                return true;
            }
            else if (sPropName == "GUID")
            {
                return true;
            }
            else if (sPropName == "FeatRefGUID")
            {
                return true;
            }
            else if (sPropName == "Version")
            {
                return true;
            }
            else if (sPropName == "TimeStamp")
            {
                return true;
            }
            else if (sPropName == "DeleteFlag")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new definition whose applies-to filter lists RX class names. Both gives five
        /// classes, CogoPoint gives CogoPoint and DBPoint, FeatureLine gives FeatureLine, Polyline
        /// and Polyline3d, and any other value leaves the filter empty. The definition is logged
        /// before it is created.
        /// </summary>
        private static ObjectId MakePropertySet(string sTableName, List<SHPAttribute> atts, DataSetObjType objType, bool bFlag = false)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            TransactionManager tm = db.TransactionManager;
            System.Collections.Specialized.StringCollection attCol = new System.Collections.Specialized.StringCollection();

            ObjectId propSetDefId = ObjectId.Null;

            if (objType == DataSetObjType.Both)
            {
                attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.CogoPoint)).Name);
                attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.FeatureLine)).Name);
                attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint)).Name);
                attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline)).Name);
                attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)).Name);
            }
            else
            {
                switch (objType)
                {
                    case DataSetObjType.CogoPoint:
                        attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.CogoPoint)).Name);
                        attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint)).Name);
                        break;
                    case DataSetObjType.FeatureLine:
                        attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Civil.DatabaseServices.FeatureLine)).Name);
                        attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline)).Name);
                        attCol.Add(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d)).Name);
                        break;
                }
            }
            Logger.AddPropSetInfo(sTableName, objType.ToString());
            using (PropertySetDefinition propSetDef = new PropertySetDefinition())
            {
                propSetDef.SetToStandard(db);
                propSetDef.SubSetDatabaseDefaults(db);
                propSetDef.AlternateName = sTableName;
                propSetDef.IsLocked = false;
                propSetDef.IsVisible = true;
                propSetDef.IsWriteable = true;
                propSetDef.SetAppliesToFilter(attCol, false);
                PropertyDefinitionCollection propDefs = propSetDef.Definitions;
                foreach (var att in atts)
                {
                    string attName = att.AttributeName;
                    if (IsReservedName(attName)) continue;
                    using (PropertyDefinition propDef = new PropertyDefinition())
                    {
                        propDef.SetToStandard(db);
                        propDef.SubSetDatabaseDefaults(db);
                        propDef.Name = attName;
                        propDef.Description = "";
                        // With bFlag the column takes PropDataType, the AEC type that
                        // GetProperties records when reading a set. Otherwise it takes
                        // PropSetDataType.
                        if (bFlag)
                        {
                            propDef.DataType = att.PropDataType;
                        }
                        else
                        {
                            propDef.DataType = att.PropSetDataType;
                        }
                        // The zero default depends on PropSetDataType even when bFlag made
                        // PropDataType the column type.
                        if (att.PropSetDataType == DataType.Integer)
                        {
                            propDef.DefaultData = 0;
                        }
                        propDefs.Add(propDef);
                    }
                }
                // The definition is stored in the database's definition dictionary under
                // sTableName. The transaction takes ownership of the new object, and its ObjectId
                // is only valid after it has been added.
                using (Transaction tr = tm.StartTransaction())
                {
                    using (DictionaryPropertySetDefinitions dPropSetDefs = new DictionaryPropertySetDefinitions(db))
                    {
                        dPropSetDefs.AddNewRecord(sTableName, propSetDef);
                        tm.AddNewlyCreatedDBObject(propSetDef, true);
                        propSetDefId = propSetDef.ObjectId;
                        tr.Commit();
                    }
                }
                return propSetDefId;
            }
        }

        /// <summary>
        /// Appends a property to the set's definition and returns the value from Definitions.Add.
        /// It returns -1 for a reserved name, in which case the transaction is not committed and
        /// the definition is left unchanged. The caller looks the id up again by name afterwards.
        /// </summary>
        private static int AddPropertyToPropertySet(PropertySet propSet, string propName, DataType propSetDataType)
        {
            int pid = -1;
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PropertySetDefinition propertySetDefinition = propSet.PropertySetDefinition.GetObject(OpenMode.ForWrite) as PropertySetDefinition;
                var propDefs = propertySetDefinition.Definitions;
                if (!IsReservedName(propName))
                {
                    using (PropertyDefinition propDef = new PropertyDefinition())
                    {
                        propDef.SetToStandard(db);
                        propDef.SubSetDatabaseDefaults(db);
                        propDef.Name = propName;
                        propDef.Description = "";
                        propDef.DataType = propSetDataType;
                        pid = propDefs.Add(propDef);
                    }
                    trans.Commit();
                }
            }
            return pid;
        }
        
        /// <summary>
        /// Returns false for a null value. Otherwise it writes into every attached set whose
        /// definition name matches and returns true once one has been processed, even if the value
        /// could not be converted or written.
        /// </summary>
        public static bool SetValuesFromPropertySetByName(string propSetName, string pname, DBObject dbobj, object value, DataType dataTyp)
        {
            if (value == null) { return false; }
            bool bRet = false;

            // Uses the working database's transaction manager, while the other helpers use the
            // active document's.
            TransactionManager tm = HostApplicationServices.WorkingDatabase.TransactionManager;
            ObjectIdCollection propSetIds = Autodesk.Aec.PropertyData.DatabaseServices.PropertyDataServices.GetPropertySets(dbobj);
            using (Transaction t = tm.StartTransaction())
            {
                foreach (ObjectId psid in propSetIds)
                {
                    var propSet = tm.GetObject(psid, OpenMode.ForWrite, false, false) as PropertySet;
                    if (propSet.PropertySetDefinitionName != propSetName) continue;
                    int itest = -1;
                    try
                    {
                        try
                        {
                            // The name must match exactly, and an unknown name throws.
                            itest = propSet.PropertyNameToId(pname);
                        }
                        catch (System.Exception ex)
                        {
                            // Only an exception whose message is exactly "eKeyNotFound" adds the
                            // property. After adding it, the set is attached again and reopened so
                            // the new property can be found, and the id is looked up a second
                            // time.
                            if (ex.Message == "eKeyNotFound")
                            {
                                itest = AddPropertyToPropertySet(propSet, pname, dataTyp);
                                PropertyDataServices.AddPropertySet(dbobj, propSet.PropertySetDefinition);
                                propSet = tm.GetObject(psid, OpenMode.ForWrite, false, false) as PropertySet;
                                itest = propSet.PropertyNameToId(pname);

                            }
                        }
                        var pType = propSet.GetPropertySetDataAt(itest).DataType;
                        // A set that is not open for write is skipped without an error and still
                        // counts as success.
                        if (propSet.IsWriteEnabled)
                        {
                            // Data types without a case here, and values that fail to parse, leave
                            // the property unchanged.
                            switch (pType)
                            {
                                case DataType.Graphic:
                                    propSet.SetAt(itest, value);
                                    break;
                                case DataType.Integer:
                                    // The value is parsed from its string form, so "12" gives 12
                                    // while "12.5" or "abc" write nothing.
                                    int iconvvalue = 1;
                                    if (int.TryParse(value.ToString(), out iconvvalue))
                                    {
                                        propSet.SetAt(itest, iconvvalue);
                                    }
                                    break;
                                case DataType.Real:
                                    double dconvvalue = 1;
                                    // Parsing follows the current culture, so whether "1,5" or
                                    // "1.5" reads as one and a half depends on the machine's
                                    // settings.
                                    if (double.TryParse(value.ToString(), out dconvvalue))
                                    {
                                        propSet.SetAt(itest, dconvvalue);
                                    }
                                    break;
                                case DataType.Text:
                                    // Backslashes are replaced with forward slashes, so a path
                                    // like "C:\data\a.shp" is stored as "C:/data/a.shp".
                                    propSet.SetAt(itest, value.ToString().Replace(@"\", @"/"));
                                    break;
                                case DataType.TrueFalse:
                                    bool bconvvalue = false;
                                    // bool.TryParse accepts only "true" or "false" in any letter
                                    // case, so "1" or "Yes" write nothing.
                                    if (bool.TryParse(value.ToString(), out bconvvalue))
                                    {
                                        propSet.SetAt(itest, bconvvalue);
                                    }
                                    break;
                            }
                        }
                        bRet = true;
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        // Only AutoCAD runtime exceptions are caught here and logged with the
                        // property name.
                        Logger.AddErrorMessage("Setting Prop Set", ex.Message, pname);
                    }
                    t.Commit();
                }
            }
            return bRet;
        }

        /// <summary>
        /// Writes the text value to property propertyName of the first attached set named propertySetName.
        /// No type conversion is done, and the value is written as given.
        /// </summary>
        public static void SetProperty(ObjectId oId, string propertySetName, string propertyName, string value)
        {
            // Unlike SetValuesFromPropertySetByName, this never adds a missing property, so an
            // unknown propertyName throws from PropertyNameToId. The object is opened for write
            // even on a locked layer.
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                DBObject obj = trans.GetObject(oId, OpenMode.ForWrite, false, true);
                ObjectIdCollection psIds = PropertyDataServices.GetPropertySets(obj);
                foreach (ObjectId psId in psIds)
                {
                    PropertySet ps = trans.GetObject(psId, OpenMode.ForWrite) as PropertySet;
                    if (ps.PropertySetDefinitionName == propertySetName)
                    {
                        int pid = ps.PropertyNameToId(propertyName);
                        ps.SetAt(pid, value);
                        break;
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Returns the raw value from the last attached set with a matching definition name, or
        /// null when none matches. A property name that set does not contain throws from
        /// PropertyNameToId.
        /// </summary>
        public static object GetProperty(DBObject obj, string psName, string propName)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            object rValue = null;

            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                ObjectIdCollection psIds = PropertyDataServices.GetPropertySets(obj);
                foreach (ObjectId psId in psIds)
                {
                    PropertySet ps = trans.GetObject(psId, OpenMode.ForRead) as PropertySet;
                    if (ps.PropertySetDefinitionName == psName)
                    {
                        int pid = ps.PropertyNameToId(propName);
                        rValue = ps.GetAt(pid);
                    }
                }
                trans.Commit();
            }
            return rValue;
        }
    }
}
