/*
 * Extension methods that fill in a block reference the caller has just placed. AddAttributes adds
 * an attribute reference for each non-constant attribute definition in the given block definition,
 * places it through the reference's block transform, registers it with the transaction, and
 * records its id, tag and text in the Attributes collection. UpdateDynamicBlockProperty finds the
 * first dynamic property with the requested name and passes it to SetValue, which reads a string
 * or a number from the point data through the mapping. Both methods run inside the caller's open
 * transaction.
 */
using AeccSHPImportExportApp.Blocks;
using AeccSHPImportExportApp.Settings;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Extensions
{
    public static class BlockReferenceExtensions
    {
        public static void AddAttributes(this BlockReference blkRef, Transaction tr, BlockTableRecord blkTblR, Attributes atts)
        {
            foreach (ObjectId id in blkTblR)
            {
                // Constant attributes keep their value in the definition, so they get no attribute
                // reference on the block reference.
                if (id.GetObject(OpenMode.ForRead) is AttributeDefinition attDef && !attDef.Constant)
                {
                    AttributeReference attRef = new AttributeReference();
                    attRef.SetAttributeFromBlock(attDef, blkRef.BlockTransform);
                    // The definition position is mapped through the same block transform. For
                    // example, a definition at (1,0,0) in a reference inserted at (10,5,0) with no
                    // scale or rotation ends up at (11,5,0).
                    attRef.Position = attDef.Position.TransformBy(blkRef.BlockTransform);
                    blkRef.AttributeCollection.AppendAttribute(attRef);
                    // The attribute must be appended to the reference before it is registered. It
                    // is then committed or rolled back together with the caller's transaction.
                    tr.AddNewlyCreatedDBObject(attRef, true);
                    // The ObjectId is read only after AppendAttribute has given the attribute one.
                    atts.AddAtt(attRef.ObjectId, attRef.Tag, attRef.TextString);
                }
            }
        }

        public static void UpdateDynamicBlockProperty(this BlockReference blkRef, string dynPropName, dynamic ptInfo, DynamicBlockMapping dynBlkMapping)
        {
            try
            {
                // When the mapping has no value, the property is left as it is.
                if (dynBlkMapping.Value == null)
                {
                    return;
                }

                foreach (DynamicBlockReferenceProperty dynBlckRefProp in blkRef.DynamicBlockReferencePropertyCollection)
                {
                    if (dynBlckRefProp.PropertyName == dynPropName)
                    {
                        // Only the angular case passes true, which turns on degree conversion.
                        // Units types other than these four leave the property unchanged.
                        switch (dynBlckRefProp.UnitsType)
                        {
                            // Rotation
                            case DynamicBlockReferencePropertyUnitsType.Angular:
                                SetValue(ptInfo, dynBlkMapping, dynBlckRefProp, true);
                                break;

                            // Area
                            case DynamicBlockReferencePropertyUnitsType.Area:
                                SetValue(ptInfo, dynBlkMapping, dynBlckRefProp, false);
                                break;

                            // Distance, Width
                            case DynamicBlockReferencePropertyUnitsType.Distance:
                                SetValue(ptInfo, dynBlkMapping, dynBlckRefProp, false);
                                break;

                            // No units
                            case DynamicBlockReferencePropertyUnitsType.NoUnits:
                                SetValue(ptInfo, dynBlkMapping, dynBlckRefProp, false);
                                break;
                        }

                        // The search stops at the first property whose name matches.
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged with the property name and not rethrown, so the caller
                // continues.
                Logger.AddErrorMessage("UpdateDynamicBlockProperty", ex.Message, dynPropName);
            }
        }

        private static void SetValue(dynamic ptInfo, DynamicBlockMapping dynBlkMapping, DynamicBlockReferenceProperty dynBlckRefProp, bool isAngle)
        {

            // The type of the property's current value decides how the mapping is read. A failed
            // TryGet, or any other value type, leaves the property unchanged.
            if (dynBlckRefProp.Value is string)
            {
                if (dynBlkMapping.TryGetString(ptInfo, out string str))
                {
                    dynBlckRefProp.Value = str;
                }
            }
            else if (dynBlckRefProp.Value.IsNumeric())
            {
                if (dynBlkMapping.TryGetDouble(ptInfo, out double num))
                {
                    if (isAngle)
                    {
                        // AutoCAD stores angular dynamic properties in radians, so the mapped
                        // number is treated as degrees and converted first.
                        dynBlckRefProp.Value = num.DegreeToRadians();
                    }
                    else
                    {
                        dynBlckRefProp.Value = num;
                    }
                }
            }
        }
    }
}
