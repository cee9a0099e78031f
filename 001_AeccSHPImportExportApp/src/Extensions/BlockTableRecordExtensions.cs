/*
 * Builds the lists of properties a user can map data onto, each entry a BlockPropertyItem tagged
 * with the DynamicSettingType it came from. One method reads the attribute definitions of a block
 * definition, another reads the parameters of a dynamic block, and a third returns a fixed set of
 * scale and rotation entries. Reading dynamic parameters needs a temporary reference, which is
 * added inside a transaction that is never committed. Every method returns a new list, which is
 * empty when the block has nothing of that kind.
 */
using System.Collections.Generic;
using AeccSHPImportExportApp.Settings;
using AeccSHPImportExportApp.UI;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;


namespace AeccSHPImportExportApp.Extensions
{
    public static class BlockTableRecordExtensions
    {
        /// <summary>
        /// 블록 정의에서 모든 AttributeDefinition(ATTDEF)을 BlockPropertyItem 리스트로 변환
        /// </summary>
        public static List<BlockPropertyItem> GetAttributeDefinitions(this BlockTableRecord blkTblRec)
        {
            // Stays empty when the definition has no attribute definitions, so the loop is
            // skipped.
            var attDefsItems = new List<BlockPropertyItem>();

            // 블록 테이블 레코드에서 ObjectId들을 순회
            if (blkTblRec.HasAttributeDefinitions)
            {
                // ObjectId.GetObject works through the database's top transaction, so the caller
                // must have one open while this loop runs.
                foreach (ObjectId entId in blkTblRec)
                {
                    using AttributeDefinition attDef = entId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                    // Entities that are not attribute definitions, such as lines or circles, give
                    // null from the as-cast and are skipped.
                    if (attDef != null)
                    {
                        // Constant definitions are still listed but flagged read-only, and every
                        // attribute entry is typed as text.
                        var _blkPropItem = new BlockPropertyItem
                        {
                            AttributeName = attDef.Tag,            // ATTDEF 태그
                            Description = attDef.Prompt,           // 속성 프롬프트
                            IsReadOnly = attDef.Constant,          // 상수 여부
                            DynSettingType = DynamicSettingType.Attribute,
                            PropertyTypeCode = DwgDataType.kDwgText
                        };

                        attDefsItems.Add(_blkPropItem);
                    }
                }
            }

            return attDefsItems;
        }

        /// <summary>
        /// 주어진 BlockTableRecord가 다이내믹 블록이면 모든 DynamicBlockReferenceProperty를 리스트로 반환
        /// </summary>
        public static List<BlockPropertyItem> GetDynamicProperties(this BlockTableRecord blkTblRec)
        {
            List<BlockPropertyItem> props = new List<BlockPropertyItem>();

            // Blocks that are not dynamic return an empty list without opening a transaction.
            if (blkTblRec.IsDynamicBlock)
            {
                // Dynamic parameters can only be read through a reference, so a temporary
                // reference at the origin is added to model space inside a transaction that is
                // never committed, so nothing is kept in the database.
                using (Application.DocumentManager.GetDocument(blkTblRec.Database)?.LockDocument())
                using (var tr = blkTblRec.Database.TransactionManager.StartTransaction())
                using (var tempRef = new BlockReference(new Point3d(0, 0, 0), blkTblRec.ObjectId))
                {
                    // Opening model space for write needs the document lock taken above. When no
                    // document matches the database, the null-conditional gives a null lock, which
                    // using accepts, so no lock is taken.
                    var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(blkTblRec.Database), OpenMode.ForWrite);
                    space.AppendEntity(tempRef);
                    // When tr is disposed without Commit, the append is undone, and tempRef is
                    // disposed by its own using.
                    tr.AddNewlyCreatedDBObject(tempRef, true);
                    using (var dynProps = tempRef.DynamicBlockReferencePropertyCollection)
                    {
                        foreach (DynamicBlockReferenceProperty prop in dynProps)
                        {
                            // Properties with type code 12 (three reals, a point) are left out of
                            // the list offered for mapping.
                            if (prop.PropertyTypeCode != (short)DwgDataType.kDwg3Real)
                            {
                                // The raw type code is kept as a DwgDataType so the item records
                                // what kind of value the property holds.
                                var pTypeCode = (DwgDataType)prop.PropertyTypeCode;
                                var blkPropItem = new BlockPropertyItem
                                {
                                    AttributeName = prop.PropertyName,
                                    Description = prop.Description,
                                    IsReadOnly = prop.ReadOnly,
                                    UnitsType = prop.UnitsType,
                                    DynSettingType = DynamicSettingType.DynamicBlockProperty,
                                    PropertyTypeCode = pTypeCode
                                };
                                props.Add(blkPropItem);
                            }
                        }
                    }
                }
            }
            return props;
        }

        /// <summary>
        /// The block definition is never read here, so every block gets the same four entries.
        /// </summary>
        public static List<BlockPropertyItem> GetBlockProperties(this BlockTableRecord blkTblRec)
        {
            var props = new List<BlockPropertyItem>();

            // Names and descriptions both come from resource strings, so the labels follow the
            // localized resources.
            var blkPropItem = new BlockPropertyItem
            {
                AttributeName = Properties.Resources.Scale_X,
                Description = Properties.Resources.Scale_X,
                IsReadOnly = false,
                UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits,
                DynSettingType = DynamicSettingType.BlockProperty,
                PropertyTypeCode = DwgDataType.kDwgReal
            };
            // Entries are added in a fixed order: X scale, Y scale, Z scale, then rotation.
            props.Add(blkPropItem);

            blkPropItem = new BlockPropertyItem
            {
                AttributeName = Properties.Resources.Scale_Y,
                Description = Properties.Resources.Scale_Y,
                IsReadOnly = false,
                UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits,
                DynSettingType = DynamicSettingType.BlockProperty,
                PropertyTypeCode = DwgDataType.kDwgReal
            };
            props.Add(blkPropItem);

            blkPropItem = new BlockPropertyItem
            {
                AttributeName = Properties.Resources.Scale_Z,
                Description = Properties.Resources.Scale_Z,
                IsReadOnly = false,
                UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits,
                DynSettingType = DynamicSettingType.BlockProperty,
                PropertyTypeCode = DwgDataType.kDwgReal
            };
            props.Add(blkPropItem);

            // Rotation is listed with NoUnits rather than angular units.
            blkPropItem = new BlockPropertyItem
            {
                AttributeName = Properties.Resources.Rotation,
                Description = Properties.Resources.Rotation,
                IsReadOnly = false,
                UnitsType = DynamicBlockReferencePropertyUnitsType.NoUnits,
                DynSettingType = DynamicSettingType.BlockProperty,
                PropertyTypeCode = DwgDataType.kDwgReal
            };
            props.Add(blkPropItem);
            
            // Always returns exactly four items.
            return props;
        }
    }
}
