/*
 * Holds the settings to apply to points created during an import, and applies them to either a
 * Civil 3D COGO point or a plain AutoCAD point. A description key can first be copied into the
 * settings with ApplyDescriptionKeySettings. ApplyPropertiesToPoint then writes the description,
 * number, point groups, name, layer, styles and elevation onto each new COGO point, in that order.
 * PointNumber is state shared across calls: it is advanced while searching for a free number, so
 * one instance reused for a series of points hands out increasing numbers. Objects are read
 * through GetObject, so the caller must have a transaction open.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Geometry;

using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Properties;

namespace AeccSHPImportExportApp;

public class CogoPointProperties
{
    public string RawDescription{ get; set; }
    public string RawDescriptionKeyValue { get; set; } // Decscription Key is different from RawDescription
    public bool UseDescriptionKey { get; set; }
    public bool UseDefaults { get; set; }

    public List<ObjectId> PointGroupObjIds { get; set; }
    public List<string> PointGroupNames { get; set; }
    public string PointName { get; set; }
    public ObjectId PointStyleObjId{ get; set; }
    public string PointStyleName { get; set; }
    public ObjectId PointLabelStyleObjId{ get; set; }
    public string PointLabelStyleName { get; set; }

    public int PointNumber{ get; set; }
    public string DescriptionKeySetName{get;set;}
    public string DescriptionKeyName{get;set;}
    public string LayerName{ get; set; }
    public string SettingName { get; set; }
    public bool SetElevationToZero { get; set; }
    public bool ShouldCreateAcadPoint { get; set; }

    public CogoPointProperties()
    {
        UseDefaults = true;
        // -1 means no point number was requested, because ApplyPropertiesToPoint only renumbers
        // when the value is above zero.
        PointNumber=-1;
        // Both lists start empty, so the point group loop in ApplyPropertiesToPoint runs zero
        // times when no groups are set.
        PointGroupObjIds = new List<ObjectId>();
        PointGroupNames= new List<string>();

        SetElevationToZero = false ;
        ShouldCreateAcadPoint = false;
    }
    /// <summary>
    /// Copies only the parts the key is flagged to apply. Style and label style keep both the id,
    /// which is used when applying, and the name. The layer is kept only as a name and is resolved
    /// to an id again when applied. The key's code is always stored, so ApplyPropertiesToPoint can
    /// set it as the raw description.
    /// </summary>
    public void ApplyDescriptionKeySettings(PointDescriptionKey  descKey)
    {
        if (descKey.ApplyLabelStyleId)
        {
            PointLabelStyleObjId = descKey.LabelStyleId;
            PointLabelStyleName = (descKey.LabelStyleId.GetObject(OpenMode.ForRead) as LabelStyle).Name;
        }

        if(descKey.ApplyLayerId)
        {
            LayerName = (descKey.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord).Name;
        }

        if (descKey.ApplyStyleId)
        {
            PointStyleObjId = descKey.StyleId;
            PointStyleName = (descKey.StyleId.GetObject(OpenMode.ForRead) as PointStyle).Name;
        }
        RawDescriptionKeyValue = descKey.Code;
    }
    public void ApplyPropertiesToPoint(CogoPoint cogoPt, List<string> existingPointNames )
    {
        CivilDocument d = CivilApplication.ActiveDocument;
        // The key code is assigned first, so ApplyDescriptionKeys matches the chosen key.
        if(UseDescriptionKey && RawDescriptionKeyValue != null)
        {
            cogoPt.RawDescription = RawDescriptionKeyValue;

            cogoPt.ApplyDescriptionKeys();
        }
        // A non-empty RawDescription overwrites the key code afterwards, so the styles the key
        // applied stay but the point shows this description.
        if(!String.IsNullOrEmpty(RawDescription))
        {
            cogoPt.RawDescription = RawDescription ;
        }
        
        // The property is advanced past numbers already taken, so the next point in the same run
        // starts searching from the last number used rather than from the original value. The
        // number the new point was given on creation counts as free.
        if(this.PointNumber > 0 )
        {
            // Increment Pt number till we find an unused one

            if(cogoPt.PointNumber == (uint)PointNumber || !d.CogoPoints.Contains((uint)PointNumber))
            {
                cogoPt.PointNumber = (uint)PointNumber;
            }
            else
            {
                // Example: PointNumber is 5, numbers 5 and 6 are taken, and the new point was
                // created as 7. The loop skips 5 and 6 and stops at 7 because it is the point's
                // own number. 7 is then assigned and kept here for the next call.
                while(cogoPt.PointNumber != (uint)PointNumber && d.CogoPoints.Contains((uint)PointNumber))
                {
                    PointNumber++;
                }
                cogoPt.PointNumber = (uint)PointNumber;
            }
        }
        foreach(ObjectId ptGrpObjId in this.PointGroupObjIds)
        {
            if(!ptGrpObjId.IsNull)
            {
                PointGroup ptGrp = ptGrpObjId.GetObject(OpenMode.ForWrite) as PointGroup;

                // Points are added to the group by number when they have one, otherwise by their
                // current name, which is read before the configured PointName is assigned below.
                if((int)cogoPt.PointNumber > 0)
                {
                    ptGrp.AddPointByNumberToPointGroup((int) cogoPt.PointNumber );
                }
                else // use name
                {
                    ptGrp.AddPointByNameToPointGroup(cogoPt.PointName);
                }
            }
        }
        if(!string.IsNullOrEmpty(this.PointName))
        {
            AssignPointName(cogoPt, existingPointNames);
        }
        if(!string.IsNullOrEmpty(LayerName))
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // The layer is looked up by name in the active document's database each time a point
            // is processed.
            cogoPt.LayerId = db.GetLayerObjId(LayerName);
        }
        if(this.PointStyleObjId != ObjectId.Null)
        {
            cogoPt.StyleId = this.PointStyleObjId;
        }
        if(this.PointLabelStyleObjId != ObjectId.Null)
        {
            cogoPt.LabelStyleId = this.PointLabelStyleObjId;
        }

        if(this.SetElevationToZero)
        {
            cogoPt.Elevation = -1.0E20;
        }

    }
    public void ApplyPropertiesToPoint(DBPoint dbPt)
    {
        if(!string.IsNullOrEmpty(LayerName))
        {
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            dbPt.LayerId = db.GetLayerObjId(LayerName);
        }
        
        if(this.SetElevationToZero)
        {
            // Only Z is changed; the X and Y of the position are kept.
            dbPt.Position = new Point3d(dbPt.Position.X, dbPt.Position.Y, 0);
        }
    }
    /// <summary>
    /// Any exception from setting the name is caught and reported on the command line, so the point
    /// keeps its existing name and the caller carries on.
    /// </summary>
    private void AssignPointName(CogoPoint cogoPt, List<string>existingPointNames)
    {
        try
        {
            cogoPt.PointName = PointName;
        }
        catch
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + Resources.Error_setting_name_ + PointName);
        }
    }
}
