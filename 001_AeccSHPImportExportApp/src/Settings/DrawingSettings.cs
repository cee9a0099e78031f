/*
 * Caches lists read from the active drawing and the Civil document (layers, point groups, styles,
 * sites, description key sets, block references, alignments and property set info) and offers
 * name-to-ObjectId lookups over them. Each property reads its list on the first get and keeps it
 * until the setter replaces it, so the values belong to whichever document was active at that
 * first read. The Get...ObjId methods search those cached lists, and the Create... methods only
 * build list items in memory. CreateLayer is the one method that asks the database for an id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.UI;
using AeccSHPImportExportApp.Utilities;
using AeccSHPImportExportApp.PropertySets;

namespace AeccSHPImportExportApp.Settings
{
    public class DrawingSettings
    {
        /// <summary>
        /// Stays null until the first get of Layers, which fills it from the active database's
        /// layer items.
        /// </summary>
        private ObservableCollection<LayerItem> _layers;
        public ObservableCollection<LayerItem> Layers
        {
            get
            {
                if ( _layers == null )
                {
                    // Reading the active document here means no layer list exists until a drawing
                    // is open. Later reads return the cached collection even if another document
                    // becomes active.
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    _layers = new ObservableCollection<LayerItem>( db.GetLayerItems( ) );
                }
                return _layers;
            }
            set { _layers = value; }
        }

        private ObservableCollection<PointGroupItem> _pointGroups;
        public ObservableCollection<PointGroupItem> PointGroups
        {
            get
            {
                if ( _pointGroups == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _pointGroups = new ObservableCollection<PointGroupItem>( civDoc.GetPointGroups( ) );
                }
                return _pointGroups;
            }
            set { _pointGroups = value; }
        }

        private List<StyleItem> _featureLineStyles;
        public List<StyleItem> FeatureLineStyles
        {
            get
            {
                if ( _featureLineStyles == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _featureLineStyles = civDoc.GetFeatureLineStyles( );
                }
                return _featureLineStyles;
            }
            set { _featureLineStyles = value; }
        }

        private List<StyleItem> _pointStyles;
        public List<StyleItem> PointStyles
        {
            get
            {
                if ( _pointStyles == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _pointStyles = civDoc.GetPointStyles( );
                }
                return _pointStyles;
            }
            set { _pointStyles = value; }
        }

        private List<StyleItem> _pointLabelStyles;
        public List<StyleItem> PointLabelStyles
        {
            get
            {
                if ( _pointLabelStyles == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _pointLabelStyles = civDoc.GetPointLabelStyles( );
                }
                return _pointLabelStyles;
            }
            set { _pointLabelStyles = value; }
        }
        
        /// <summary>
        /// Cached the same way as the other lists. CreateNewSite never adds to it, so a site made
        /// there cannot be found by GetSiteObjId.
        /// </summary>
        private List<SiteItem> _sites;
        public List<SiteItem> Sites
        {
            get
            {
                if ( _sites == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _sites = civDoc.GetSites( );
                }
                return _sites;
            }
            set { _sites = value; }
        }

        private List<DescriptionKeySetItem> _descKeySets;
        public List<DescriptionKeySetItem> DescKeySets
        {
            get
            {
                if ( _descKeySets == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _descKeySets = civDoc.GetDescriptionKeys( );
                }
                return _descKeySets;
            }
            set { _descKeySets = value; }
        }

        private PropertySetDWGInfo _propSetDwgInfo;
        public PropertySetDWGInfo PropSetDWGInfo
        {
            get
            {
                if ( _propSetDwgInfo == null )
                {
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    // Property set information is read under the fixed name "Settings".
                    _propSetDwgInfo = db.GetPropertySetInformation( "Settings" );
                }
                return _propSetDwgInfo;
            }
            set { _propSetDwgInfo = value; }
        }
        
        private List<BlockReferenceItem> _blockRefItems;
        public List<BlockReferenceItem> BlockRefItems
        {
            get
            {
                if ( _blockRefItems == null )
                {
                    Database db = Application.DocumentManager.MdiActiveDocument.Database;
                    _blockRefItems = db.GetBlockReferences( true );
                }
                return _blockRefItems;
            }
            set { _blockRefItems = value; }
        }
        
        private List<AlignmentItem> _alignments;
        public List<AlignmentItem> Alignments
        {
            get
            {
                if ( _alignments == null )
                {
                    CivilDocument civDoc = CivilApplication.ActiveDocument;
                    _alignments = civDoc.GetAlignments( );
                }
                return _alignments;
            }
            set { _alignments = value; }
        }

        public ObjectId GetFeatureLineStyleObjId( string styleName )
        {
            // The first entry with the exact name wins when names repeat. If no entry matches, the
            // first style in the list is returned, and an empty list makes that index throw.
            var items = FeatureLineStyles.Where( s => s.StyleName == styleName ).Select( s => s.StyleId ).ToList( );
            if ( items.Count > 0 ) return items[0];

            return FeatureLineStyles[0].StyleId;
        }
        
        public ObjectId GetPointGroupObjId( string ptGroupName )
        {
            // Unlike the style lookups, an unknown name gives ObjectId.Null rather than a fallback
            // entry. A group added by CreateNewPointGroup also returns ObjectId.Null, because it
            // was stored with that id.
            var items = PointGroups.Where( s => s.PointGroupName == ptGroupName ).Select( s => s.PointGroupId ).ToList( );
            if ( items.Count > 0 ) return items[0];

            return ObjectId.Null;
        }
        
        public ObjectId GetPointStyleObjId( string ptStyleName )
        {
            var items = PointStyles.Where( s => s.StyleName == ptStyleName ).Select( s => s.StyleId ).ToList( );
            if ( items.Count > 0 ) return items[0];

            // Same fallback as feature line styles: an unmatched name such as a misspelled style
            // resolves to the first point style in the list.
            return PointStyles[0].StyleId;
        }
        
        public ObjectId GetPointLabelStyleObjId( string ptLabelStyleName )
        {
            var items = PointLabelStyles.Where( s => s.StyleName == ptLabelStyleName ).Select( s => s.StyleId ).ToList( );
            if ( items.Count > 0 ) return items[0];

            return PointLabelStyles[0].StyleId;
        }
        
        /// <summary>
        /// An unmatched name gives ObjectId.Null, so callers can tell a missing site from a found
        /// one.
        /// </summary>
        public ObjectId GetSiteObjId( string siteName )
        {
            var items = Sites.Where( s => s.SiteName == siteName ).Select( s => s.SiteObjId ).ToList( );
            if ( items.Count > 0 ) return items[0];

            return ObjectId.Null;
        }
        
        /// <summary>
        /// Builds a detached SiteItem with a null id and does not add it to Sites. On an exception
        /// it logs and returns null.
        /// </summary>
        public SiteItem CreateNewSite( string siteName )
        {
            try
            {
                var newSite = new SiteItem { SiteName = siteName, SiteObjId = ObjectId.Null };
                return newSite;
            }
            catch ( System.Exception ex )
            {
                C3DRUtilities.WriteErrorMessage( "CreateNewSite", ex.Message );
                return null;
            }
        }
        
        public LayerItem CreateLayer( string lyrName )
        {
            try
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                // The layer id comes from the database by name, and the item then joins the cached
                // list.
                ObjectId lyrObjId = db.GetLayerObjId( lyrName );

                var newLayer = new LayerItem { LayerId = lyrObjId, LayerName = lyrName };
                // Reading Layers here triggers the lazy load if it has not happened yet, so the
                // new item is added to the full list.
                Layers.Add( newLayer );
                // Sorting swaps in a new collection. Anything still holding the old collection
                // sees the new item unsorted at its end, and the plain setter raises no change
                // notice.
                Layers = new ObservableCollection<LayerItem>( Layers.OrderBy( x => x.LayerName ).ToList( ) );
                return newLayer;
            }
            catch ( System.Exception ex )
            {
                C3DRUtilities.WriteErrorMessage( "CreateLayer", ex.Message );
                return null;
            }
        }
        
        /// <summary>
        /// Adds a placeholder group with ObjectId.Null to PointGroups. Errors are logged and
        /// swallowed, so the caller gets no signal of failure.
        /// </summary>
        public void CreateNewPointGroup( string ptGroupName )
        {
            try
            {
                var newPtGrpItem = new PointGroupItem { PointGroupId = ObjectId.Null, 
                                                         PointGroupName = ptGroupName };
                PointGroups.Add( newPtGrpItem );
            }
            catch ( System.Exception ex )
            {
                C3DRUtilities.WriteErrorMessage( "CreateNewPointGroup", ex.Message );
            }
        }        
    }
}
