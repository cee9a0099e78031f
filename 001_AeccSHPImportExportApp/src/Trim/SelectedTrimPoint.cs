using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace AeccSHPImportExportApp.Trim;

#region TrimIntersectionPoint
public class TrimIntersectionPoint
{
    public double Parameter { get; set; }
    public Point3d IntersectionPt { get; set; }

}
#endregion

public class FeatureLinePointData
{
    public double Param { get; set; }
    public Autodesk.AutoCAD.Geometry.Point3d Point { get; set; }
    public Autodesk.Civil.FeatureLinePointType PointType { get; set; }
}

/// <summary>
/// Points where one object to trim crosses the boundary.
/// </summary>
public class SelectedTrimPoint
{
    public ObjectId ObjIdToTrim { get; set; }
    public List<TrimIntersectionPoint> CrossingPoints { get; set; }

    public SelectedTrimPoint()
    {
        CrossingPoints = [];
    }
}

public class SelectedTrimPointHolder
{
    public List<SelectedTrimPoint> SelectedTrimPoints { get; }

    public SelectedTrimPointHolder()
    {
        SelectedTrimPoints = [];
    }

    /// <summary>
    /// Looks up the first entry for the object id. If an id was added twice, later entries are
    /// never returned.
    /// </summary>
    public bool TryGet(ObjectId objIdToGet, out SelectedTrimPoint selectedTrimPt)
    {
        selectedTrimPt = SelectedTrimPoints.Where(p => p.ObjIdToTrim == objIdToGet).FirstOrDefault();
        return selectedTrimPt != null;
    }
}
