/*
 * Extension methods on a drawing Database that handle layers, property set definitions and block
 * definitions. The layer helpers read the layer table, test whether names exist and create layers,
 * including a host copy of an xref layer's color, linetype and other settings. CheckLayerPresence
 * records missing layers in DrawingSettings so they can be created later. The property set helpers
 * walk DictionaryPropertySetDefinitions, either into a full description tree or into
 * QueryObjectProperty entries for definitions that apply to COGO points or feature lines. The
 * block helpers list named block definitions with their properties and preview icons, and resolve
 * a block name to its record id.
 */
using AeccSHPImportExportApp.PropertySets;
using AeccSHPImportExportApp.Query;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.Data;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData;
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.Aec.PropertyData.Services;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices;

namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// This class is a Database class extension class which has utility methods which manipulate database
    /// </summary>
    public static class DatabaseExtensions
    {
        /// <summary>
        /// This extension method returns layer items from a database
        /// </summary>
        /// <returns></returns>
        public static List<LayerItem> GetLayerItems(this Database db)
        {
            // ObjectId.GetObject needs an active top transaction. This method starts none, so the
            // caller must already have one open.
            var ds = new List<LayerItem>();
            LayerTable lt = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            foreach (ObjectId layerId in lt)
            {

                LayerTableRecord ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                var layerItem = new LayerItem();
                layerItem.LayerName = ltr.Name;
                layerItem.LayerId = layerId;
                ds.Add(layerItem);
            }
            // The list is sorted by name with the default string comparer, whatever order the
            // layer table enumerates in.
            return ds.OrderBy(l => l.LayerName).ToList();
        }

        /// <summary>
        /// THis extension method returns the layer object id for the requested layer
        /// if layer is not present it creates a new one.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public static ObjectId GetLayerObjId(this Database db, string layerName)
        {
            LayerTable lt;
            ObjectId layerId = db.LayerTableId;
            lt = layerId.GetObject(OpenMode.ForRead) as LayerTable;
            // An existing layer's id is returned at once, without a transaction and without
            // changing anything.
            if (lt.Has(layerName) == true)
                return lt[layerName];

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ObjectId layObjId = ObjectId.Null;
                using (LayerTableRecord ltr = new LayerTableRecord())
                {
                    ltr.Name = layerName;
                    // The layer table was opened for read outside this transaction, so it is
                    // promoted to write before the new record is added.
                    lt.UpgradeOpen();
                    layObjId = lt.Add(ltr);
                    trans.AddNewlyCreatedDBObject(ltr, true);
                    // The commit happens before the return inside the using blocks, so the new
                    // layer is saved when its id is handed back.
                    trans.Commit();
                    return layObjId;
                }
            }

        }

        /// <summary>
        /// This extension method reads propertyset information from a database
        /// </summary>
        /// <param name="db"></param>
        /// <param name="propSetName"></param>
        /// <returns></returns>
        public static PropertySetDWGInfo GetPropertySetInformation(this Database db, string propSetName)
        {
            var ds = new PropertySetDWGInfo();
            // The name only labels the result. The loop below adds every definition in the
            // dictionary, whatever its name.
            ds.Name = propSetName;
            using (var propertySetDictionaryDefinitions = new DictionaryPropertySetDefinitions(db))
            {
                foreach (ObjectId propertySetDefinitionId in propertySetDictionaryDefinitions.Records)
                {
                    var propSetDefnInfo = new PropertySetDwgDefinitionInfo();
                    var propertySetDefinition = propertySetDefinitionId.GetObject(OpenMode.ForRead) as PropertySetDefinition;
                    propSetDefnInfo.AlternateName = propertySetDefinition.AlternateName;
                    propSetDefnInfo.AppliesToAll = propertySetDefinition.AppliesToAll;
                    propSetDefnInfo.AppliesToFilter = propertySetDefinition.AppliesToFilter;
                    propSetDefnInfo.AutomaticallyBoundSpaces = propertySetDefinition.AutomaticallyBoundSpaces;
                    propSetDefnInfo.IsLocked = propertySetDefinition.IsLocked;
                    propSetDefnInfo.IsStyleBased = propertySetDefinition.IsStyleBased;
                    propSetDefnInfo.IsVisible = propertySetDefinition.IsVisible;
                    propSetDefnInfo.IsWriteable = propertySetDefinition.IsWriteable;
                    propSetDefnInfo.LocalizedName = propertySetDefinition.LocalizedName;
                    propSetDefnInfo.Name = propertySetDefinition.Name;

                    // Classifications and property definitions are converted by their own
                    // extension methods into nested info objects.
                    propSetDefnInfo.Classifications = propertySetDefinition.Classifications.GetClassificationInfo();
                    propSetDefnInfo.Definitions = propertySetDefinition.Definitions.GetDefinitionsInfo();
                    ds.PropSetInfo.Add(propSetDefnInfo);
                }
                return ds;
            }
        }

        /// <summary>
        /// This extension method reads propertyset information from a database
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static ObservableCollection<QueryObjectProperty> GetPropertySetInformation(this Database db)
        {
            ObservableCollection<QueryObjectProperty> queryObjectProperties = new ObservableCollection<QueryObjectProperty>();
            using (var propertySetDictionaryDefinitions = new DictionaryPropertySetDefinitions(db))
            {
                foreach (ObjectId propertySetDefinitionId in propertySetDictionaryDefinitions.Records)
                {
                    var propertySetDefinition = propertySetDefinitionId.GetObject(OpenMode.ForRead) as PropertySetDefinition;
                    RXClass cogoPointClass = RXObject.GetClass(typeof(CogoPoint));
                    RXClass featureLineClass = RXObject.GetClass(typeof(FeatureLine));
                    // A definition qualifies if it applies to all objects, or if its filter holds
                    // the runtime class name of CogoPoint or FeatureLine, or one of the two
                    // literal names listed below.
                    if (propertySetDefinition.AppliesToAll == true
                        || propertySetDefinition.AppliesToFilter.Contains(cogoPointClass.Name)
                        || propertySetDefinition.AppliesToFilter.Contains(featureLineClass.Name)

                        || propertySetDefinition.AppliesToFilter.Contains("Featureline")
                        || propertySetDefinition.AppliesToFilter.Contains("Cogo Point")
                        )
                    {
                        var properties = propertySetDefinition.Definitions;
                        foreach (PropertyDefinition property in properties)
                        {
                            // One entry is made per property definition. For set "Survey" and
                            // property "Code", the display name is the resource prefix followed by
                            // "Survey: Code". ObjectType records the runtime type of the
                            // property's default value.
                            QueryObjectProperty queryProp = new QueryObjectProperty()
                            {
                                DisplayPropertyName = Properties.Resources.PS_ + propertySetDefinition.Name + ": " + property.Name,
                                CivilObjType = CivilObjectType.PropertySet,
                                PropertyName = property.Name,
                                UDPClassificationNameOrPropertySetName = propertySetDefinition.Name,
                                ObjectType = property.DefaultData.GetType()
                            };
                            queryObjectProperties.Add(queryProp);
                        }
                    }
                }
                return queryObjectProperties;
            }
        }

        /// <summary>
        /// This extension service method checks if the database contains a layer and returns true or false
        /// </summary>
        /// <param name="db"></param>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public static bool HasLayer(this Database db, string layerName)
        {
            var layerTable = db.LayerTableId.GetObject(OpenMode.ForRead) as LayerTable;
            // Like GetLayerItems, this opens the layer table through an active top transaction
            // that the caller must supply.
            return layerTable.Has(layerName);
        }

        /// <summary>
        /// This extension method checks if all the rule layers exist in the drawing.
        /// If not. a list will be populated and be used to create the layers later.
        /// Because when creating an SDF feature class in the non interacting phase,
        /// new layers cannot be created.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sttngs"></param>
        public static void CheckLayerPresence(this Database db, List<SHPSetting> sttngs, DrawingSettings dwgSettings)
        {
            // Settings with a null or empty layer name are skipped. Each missing name is added
            // with a null ObjectId, and the list is not checked for names already recorded.
            foreach (var sttng in sttngs)
            {
                if (string.IsNullOrEmpty(sttng.LayerName) == false)
                {
                    if (!db.HasLayer(sttng.LayerName))
                    {
                        var li = new LayerItem();
                        li.LayerName = sttng.LayerName;
                        li.LayerId = ObjectId.Null;
                        dwgSettings.Layers.Add(li);
                    }
                }
            }
        }

        /// <summary>
        /// This method checks if the XREF layer exists in the opened drawing
        /// if not, creates it.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="layerName"></param>
        /// <param name="layerXrefObjId"></param>
        /// <param name="dbXref"></param>
        public static void CheckXREFLayer(this Database db, string layerName, ObjectId layerXrefObjId, Database dbXref)
        {
            // The method does nothing when the host drawing already has a layer of that name.
            if (!db.HasLayer(layerName))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    //get the layers:
                    //don't use the same layer object id from the xref drawing, the original layer table record from the xref drawing will also get modified!
                    var xRefLayerObjId = dbXref.GetLayerObjId(layerName);
                    // The source layer record comes from layerXrefObjId. Its properties are copied
                    // onto a new record that belongs to this drawing.
                    var layerTableRecordXref = layerXrefObjId.GetObject(OpenMode.ForRead, false) as LayerTableRecord;
                    var layerTry = new LayerTableRecord();
                    layerTry.Name = layerName;
                    layerTry.Color = layerTableRecordXref.Color;
                    var lineTableRecordXrefName = (layerTableRecordXref.LinetypeObjectId.GetObject(OpenMode.ForRead) as LinetypeTableRecord).Name;
                    var linetableXref = tr.GetObject(db.LinetypeTableId, OpenMode.ForRead) as LinetypeTable;
                    // The xref linetype name is reduced with GetXREFLayerNameRoot and matched
                    // exactly against this drawing's linetypes. If nothing matches, the new layer
                    // keeps the linetype a fresh record starts with.
                    var newLineTableRecordXRefName = lineTableRecordXrefName.GetXREFLayerNameRoot();
                    foreach (ObjectId ltr in linetableXref)
                        if ((ltr.GetObject(OpenMode.ForRead) as LinetypeTableRecord).Name == newLineTableRecordXRefName)
                        {
                            layerTry.LinetypeObjectId = ltr; break;
                        }
                    layerTry.Annotative = layerTableRecordXref.Annotative;
                    layerTry.Description = layerTableRecordXref.Description;
                    // The xref layer's extended data is copied onto the new record as well.
                    layerTry.XData = layerTableRecordXref.XData;
                    layerTry.LineWeight = layerTableRecordXref.LineWeight;

                    (tr.GetObject(db.LayerTableId, OpenMode.ForWrite) as LayerTable).Add(layerTry);
                    tr.AddNewlyCreatedDBObject(layerTry, true);
                    // The layer table is opened for write only inside this transaction. The new
                    // record is registered with the transaction before the commit.
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// This extension method gets the block preview icon
        /// </summary>
        /// <param name="db"></param>
        /// <param name="blkTblRecObjId"></param>
        /// <returns></returns>
        public static BitmapSource GetBlockPreviewIcon(this Database db, ObjectId blkTblRecObjId)
        {
            // An invalid or erased id returns null at once, without starting a transaction.
            if (blkTblRecObjId.IsValid == false || blkTblRecObjId.IsErased == true)
                return null;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var btr = (tr.GetObject(blkTblRecObjId, OpenMode.ForRead) as BlockTableRecord);
                // The thumbnail comes back as object, and any result that is not a BitmapSource
                // becomes null.
                object bm = CMLContentSearchPreviews.GetBlockTRThumbnail(btr);
                return bm as BitmapSource;
            }
        }

        /// <summary>
        /// This extension method reads the block reference definitions in the active drawing
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public static List<BlockReferenceItem> GetBlockReferences(this Database db, bool isBlockInDrawing)
        {
            // Items are added one by one. An exception part way through is logged with the method
            // name, and the blocks gathered so far are still returned.
            List<BlockReferenceItem> blockRefItems = new List<BlockReferenceItem>();
            try
            {
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    BlockTable acBlkTbl;
                    acBlkTbl = db.BlockTableId.GetObject(OpenMode.ForRead) as BlockTable;
                    try
                    {
                        foreach (ObjectId acObjId in acBlkTbl)
                        {

                            using (BlockTableRecord btr = acObjId.GetObject(OpenMode.ForRead) as BlockTableRecord)
                            {
                                // Names containing an asterisk are skipped, which excludes
                                // anonymous and layout blocks such as *Model_Space.
                                if (btr.Name.Contains("*") == false)
                                {
                                    BlockReferenceItem blkRef = new BlockReferenceItem();
                                    blkRef.BlockName = btr.Name;
                                    // Every item gets the same IsInDrawing flag, copied from the
                                    // argument.
                                    blkRef.IsInDrawing = isBlockInDrawing;
                                    // Properties are appended in this order: attribute
                                    // definitions, then dynamic properties, then general block
                                    // properties.
                                    blkRef.BlockProperties.AddRange(btr.GetAttributeDefinitions());
                                    blkRef.BlockProperties.AddRange(btr.GetDynamicProperties());
                                    blkRef.BlockProperties.AddRange(btr.GetBlockProperties());
                                    // Each icon lookup starts its own transaction inside the outer
                                    // one, once per block.
                                    blkRef.IconPreview = db.GetBlockPreviewIcon(acObjId);
                                    blockRefItems.Add(blkRef);
                                }
                            }
                        }
                    }
                    finally
                    {
                        acBlkTbl?.Dispose();
                    }
                }
            }
            catch (System.Exception ex) 
            {
                C3DRUtilities.WriteErrorMessage("GetBlockReferences", ex.Message);
            }
            return blockRefItems;
        }

        /// <summary>
        /// This extension method returns the Block table record Object id
        /// </summary>
        /// <returns></returns>
        public static ObjectId GetBlockTableRecordObjectId(this Database db, string blockName)
        {
            ObjectId objId;
            using (Transaction acTrans = db.TransactionManager.StartTransaction())
            {
                ObjectId acBlkTblId = db.BlockTableId;
                BlockTable acBlkTbl = acBlkTblId.GetObject(OpenMode.ForRead) as BlockTable;
                // A name the block table does not have gives ObjectId.Null instead of an
                // exception.
                if (acBlkTbl.Has(blockName))
                {
                    objId = acBlkTbl[blockName];
                }
                else
                {
                    objId = ObjectId.Null; ;
                }
            }
            // The transaction is disposed without Commit, which aborts it. Nothing is written,
            // because the method only reads.
            return objId;
        }
    }
}
