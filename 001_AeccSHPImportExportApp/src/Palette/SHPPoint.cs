/*
 * Holds one point row of the palette, for either a Civil 3D COGO point or a plain AutoCAD DBPoint,
 * on top of the shared SHPBase fields. Update reads the number, the formatted northing and easting
 * and the descriptions straight from the drawing object. The refresh command drops the row from
 * its parent's Points list when the object is gone. Otherwise it has GetSHPPointData build a fresh
 * row from the object and copies every field onto this instance.
 */
using AeccSHPImportExportApp.Extensions;
using AeccSHPImportExportApp.Utilities;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Palette;
public class SHPPoint : SHPBase
{
    RelayCommand? _onRefresh;
    /// <summary>
    /// Zero for a plain DBPoint, which has no point number.
    /// </summary>
    public uint PointNumber { get; set; }
    public string? Northing { get; set; }
    public string? Easting { get; set; }
    public string? RawDescription { get; set; }
    public string? FullDescription { get; set; }

    public SHPPoint(SHPPoints parent) : base(parent)
    {
    }
    /// <summary>
    /// ObjId.GetObject opens through the database's top transaction, so the caller must already
    /// have one started; an invalid or erased id leaves every field unchanged.
    /// </summary>
    public void Update()
    {
        if (ObjId.IsValid)
        {
            if (!ObjId.IsErased)
            {
                // The class is matched by DXF name, and any object that is not a COGO point is
                // read as a DBPoint.
                if (ObjId.ObjectClass.DxfName == RXObject.GetClass(typeof(CogoPoint)).DxfName)
                {
                    CogoPoint? cogoPoint = ObjId.GetObject(OpenMode.ForRead) as CogoPoint;
                    PointNumber = cogoPoint.PointNumber;
                    Northing = Formatter.FormatCoordinate(cogoPoint.Northing);
                    Easting = Formatter.FormatCoordinate(cogoPoint.Easting);
                    RawDescription = cogoPoint.RawDescription;
                    FullDescription = cogoPoint.FullDescription;
                }
                else
                {
                    DBPoint? point = ObjId.GetObject(OpenMode.ForRead) as DBPoint;
                    PointNumber = 0;
                    // Northing comes from Y and Easting from X; for a point at (100, 250),
                    // Northing is the formatted 250 and Easting the formatted 100.
                    Northing = Formatter.FormatCoordinate(point.Position.Y);
                    Easting = Formatter.FormatCoordinate(point.Position.X);
                    // A DBPoint has no descriptions, so both are set to empty strings rather than
                    // left null.
                    RawDescription = "";
                    FullDescription = "";
                }
            }
        }
    }
    public ICommand RefreshObject
    {
        get
        {
            _onRefresh ??= new RelayCommand(param =>
            {
                OnRefresh();
            }
            );
            return _onRefresh;
        }
    }
    public void OnRefresh()
    {
        try
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            using DocumentLock docLock = acDoc.LockDocument();
            SHPPoints? shpPoints = _parent as SHPPoints;
            // An erased or invalid object removes this row from the parent's Points list and
            // returns before any transaction is started.
            if (ObjId.IsErased || !ObjId.IsValid)
            {
                shpPoints.Points.Remove(this);
                return;
            }
            using Transaction acTrans = acDoc.TransactionManager.StartTransaction();
            SHPPoint? shpPoint;
            if (ObjId.ObjectClass.DxfName == RXObject.GetClass(typeof(CogoPoint)).DxfName)
            {
                // GetSHPPointData builds a separate SHPPoint under the same parent; only its
                // values are copied, so this instance keeps its place in the collection.
                shpPoint = (ObjId.GetObject(OpenMode.ForRead) as CogoPoint).GetSHPPointData(shpPoints);
            }
            else
            {
                shpPoint = (ObjId.GetObject(OpenMode.ForRead) as DBPoint).GetSHPPointData(shpPoints);
            }
            // The SHPBase fields are copied first, then the point-specific ones.
            ImportDate = shpPoint.ImportDate;
            ImportEventName = shpPoint.ImportEventName;
            LayerName = shpPoint.LayerName;
            Name = shpPoint.Name;
            SHPFileDate = shpPoint.SHPFileDate;
            SHPFileName = shpPoint.SHPFileName;
            SHPFilePath = shpPoint.SHPFilePath;
            SHPPathAndFile = shpPoint.SHPPathAndFile;
            StyleName = shpPoint.StyleName;

            Northing = shpPoint.Northing;
            Easting = shpPoint.Easting;
            FullDescription = shpPoint.FullDescription;
            PointNumber = shpPoint.PointNumber;
            RawDescription = shpPoint.RawDescription;

        }
        catch (System.Exception ex)
        {
            C3DRUtilities.WriteErrorMessage("OnRefresh", ex.Message);
        }
    }
}
