using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.Settings;

namespace AeccSHPImportExportApp.UI
{
    /// <summary>
    /// A style of the drawing as the settings lists show it; label styles also name their parent.
    /// </summary>
    public class StyleItem
    {
        public ObjectId StyleId { get; set; }
        public string StyleName { get; set; }
        public string ParentStyleName { get; set; }

        public override string ToString()
        {
            return StyleName;
        }
    }

    public class LayerItem
    {
        public ObjectId LayerId { get; set; }
        public string LayerName { get; set; }

        /// <summary>
        /// Splits a comma separated list of layer names; "*" and empty pieces are dropped.
        /// </summary>
        public static List<string> GetLayerNames(string layerNames)
        {
            return (layerNames ?? "").Split(',').Select(n => n.Trim()).Where(n => n.Length > 0 && n != "*").ToList();
        }

        public override string ToString()
        {
            return LayerName;
        }
    }

    /// <summary>
    /// A site; the siteless entry has no id.
    /// </summary>
    public class SiteItem
    {
        public ObjectId SiteObjId { get; set; }
        public string SiteName { get; set; }

        public override string ToString()
        {
            return SiteName;
        }
    }

    /// <summary>
    /// A point group; the "no point group" entry has no id.
    /// </summary>
    public class PointGroupItem
    {
        public ObjectId PointGroupId { get; set; }
        public string PointGroupName { get; set; }

        public override string ToString()
        {
            return PointGroupName;
        }
    }

    /// <summary>
    /// A description key set with the codes of its keys.
    /// </summary>
    public class DescriptionKeySetItem
    {
        public DescriptionKeySetItem()
        {
            Keys = new List<DescriptionKeyItem>();
        }

        public string KeySetName { get; set; }
        public List<DescriptionKeyItem> Keys { get; set; }

        public override string ToString()
        {
            return KeySetName;
        }
    }

    public class DescriptionKeyItem
    {
        public string DescriptionKeyName { get; set; }

        public override string ToString()
        {
            return DescriptionKeyName;
        }
    }

    /// <summary>
    /// An alignment with its station range.
    /// </summary>
    public class AlignmentItem
    {
        public ObjectId ObjId { get; set; }
        public string AlignmentName { get; set; }
        public double RawStartStation { get; set; }
        public double RawEndStation { get; set; }

        public override string ToString()
        {
            return AlignmentName;
        }
    }

    /// <summary>
    /// A block that a point can be shown with: its attributes, dynamic properties and scale and
    /// rotation, and whether it is defined in the drawing or read from a file.
    /// </summary>
    public class BlockReferenceItem
    {
        public BlockReferenceItem()
        {
            BlockProperties = new List<BlockPropertyItem>();
        }

        public string BlockName { get; set; }
        public bool IsInDrawing { get; set; }
        public List<BlockPropertyItem> BlockProperties { get; set; }
        public BitmapSource IconPreview { get; set; }

        /// <summary>
        /// One mapping per block property, each with the given parent.
        /// </summary>
        public ObservableCollection<DynamicBlockMapping> GetDynBlockMappings(DynamicBlockMappings parent)
        {
            return new ObservableCollection<DynamicBlockMapping>(BlockProperties.Select(p => new DynamicBlockMapping(parent)
            {
                AttributeName = p.AttributeName,
                Description = p.Description,
                IsReadOnly = p.IsReadOnly,
                UnitsType = p.UnitsType,
                DynSettingType = p.DynSettingType,
                PropertyTypeCode = p.PropertyTypeCode
            }));
        }

        public override string ToString()
        {
            return BlockName;
        }
    }

    public class BlockPropertyItem
    {
        public string AttributeName { get; set; }
        public string Description { get; set; }
        public bool IsReadOnly { get; set; }
        public DynamicBlockReferencePropertyUnitsType UnitsType { get; set; }
        public DynamicSettingType DynSettingType { get; set; }
        public DwgDataType PropertyTypeCode { get; set; }
    }
}
