/*
 * Describes one block for import or export: its name, path, flags, a preview image and the list of
 * attribute mappings, each child pointing back to this object as its parent. Instances come from a
 * block reference item, from LoadDwgBlockInfo over the drawing's cached block references, or from
 * CopyTo. CopyTo makes a deep copy by an XML round trip, so members marked XmlIgnore are dropped
 * from the copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using Autodesk.AutoCAD.DatabaseServices;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;

namespace AeccSHPImportExportApp.Settings
{
    /// <summary>
    /// Lets the XmlSerializer recognize Point3d values held in object-typed members such as
    /// DynamicBlockMapping.Value.
    /// </summary>
    [XmlInclude(typeof(Autodesk.AutoCAD.Geometry.Point3d))]
    public class DynamicBlockMappings : BaseViewModel
    {
        private string _blockName;
        public string BlockName
        {
            get { return _blockName; }
            set { SetProperty(ref _blockName, value); }
        }
        
        private string _blockPath;
        public string BlockPath
        {
            get { return _blockPath; }
            set { SetProperty(ref _blockPath, value);}
        }
 
        /// <summary>
        /// Excluded from XML, so a copy from CopyTo always starts with IsUpdated false.
        /// </summary>
        [XmlIgnore]
        public bool IsUpdated { get; set; }
        
        private bool _isBlockInDrawing;
        public bool IsBlockInDrawing
        {
            get { return _isBlockInDrawing; }
            set { SetProperty(ref _isBlockInDrawing, value); }
        }
        
        private bool _ShouldImportDWGAsBlock;
        public bool ShouldImportDWGAsBlock
        {
            get {return _ShouldImportDWGAsBlock;}
            set { SetProperty(ref _ShouldImportDWGAsBlock, value); }
        }
        
        public ObservableCollection<DynamicBlockMapping> DynBlockMappings { get; set; }
        
        private BitmapSource _iconPreview;
        /// <summary>
        /// Excluded from XML, so copies carry no preview image.
        /// </summary>
        [XmlIgnore]
        public BitmapSource IconPreview
        {
            get { return _iconPreview;}
            set { SetProperty(ref _iconPreview, value); }
        }
        
        /// <summary>
        /// BlockPath is left unset. The mappings are built by the block reference item with this
        /// object as their parent.
        /// </summary>
        public DynamicBlockMappings(DynamicBlockSetting parent, BlockReferenceItem blkRefItm) : base(parent)
        {
            this.BlockName =  blkRefItm.BlockName;
            this.IconPreview = blkRefItm.IconPreview;
            this.IsBlockInDrawing = blkRefItm.IsInDrawing;
            this.ShouldImportDWGAsBlock = false;
            this.DynBlockMappings = blkRefItm.GetDynBlockMappings(this);
        }
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Objects built through it have no
        /// parent.
        /// </summary>
        public DynamicBlockMappings() : base(null)
        {
        }

        /// <summary>
        /// Check the Block Attribute name and the type.
        /// </summary>
        public bool HasProperty( string attName, DynamicSettingType dynSettingType, out DynamicBlockMapping dynBlkMapping )
        {
            if ( DynBlockMappings == null )
            {
                dynBlkMapping = null;
                return false;
            }
                
            // Both the attribute name and the setting type must match, and the first match wins.
            dynBlkMapping = DynBlockMappings.Where( p => p.AttributeName == attName && p.DynSettingType == dynSettingType ).FirstOrDefault( );
            return dynBlkMapping != null;
        }

        /// <summary>
        /// Copy the dynamic block mappings into a new one
        /// </summary>
        public DynamicBlockMappings CopyTo( )
        {
            StringBuilder stb = new StringBuilder( );
            // Serializes this object to a string and reads it back, so only public, read/write,
            // non-ignored members reach the copy.
            XmlSerializer ser = new XmlSerializer( typeof( DynamicBlockMappings ) );

            XmlWriterSettings ws = new XmlWriterSettings( );
            using ( XmlWriter xw = XmlWriter.Create( stb, ws ) )
            {
                ser.Serialize( xw, this );
                using ( TextReader tr = new StringReader( stb.ToString( ) ) )
                {
                    var item = ser.Deserialize( tr ) as DynamicBlockMappings;
                    // A failed cast yields an empty instance rather than null.
                    if ( item == null ) item = new DynamicBlockMappings( );

                    if ( item.DynBlockMappings != null )
                    {
                        foreach ( var dblk in item.DynBlockMappings )
                        {
                            // Deserialized children are built with a null parent, so each one is
                            // pointed back at the copy. The copy itself keeps no parent.
                            dblk._parent = item;
                        }
                    }

                    return item;
                }
            }
        }

        public static List<DynamicBlockMappings> LoadDwgBlockInfo( DynamicBlockSetting dynBlkSetting, bool isBlockInDrawing, DrawingSettings dwgSettings )
        {
            // Builds one entry per cached block reference with an empty path and no mappings, so
            // HasProperty on these entries returns false.
            var items = dwgSettings.BlockRefItems.Select( b => new DynamicBlockMappings 
                                    { 
                                        BlockName = b.BlockName,
                                        BlockPath = "", 
                                        IconPreview = b.IconPreview, 
                                        IsBlockInDrawing = b.IsInDrawing 
                                    } ).ToList( );

            // Sorted by block name with the default string comparer.
            items = items.Select( d => d ).OrderBy( x => x.BlockName ).ToList( );

            return items;
        }
    }
}
