using Autodesk.AutoCAD.DatabaseServices;

namespace AeccSHPImportExportApp.Trim
{
  /// <summary>
  /// Defines a trim boundary, either by the Id of a boundary object
  /// or as user defined.
  /// </summary>
  public class BoundaryDefinition
  {
    /// <summary>
    /// The Id of the boundary object.
    /// </summary>
    public ObjectId BoundaryObjId { get; set; }
    /// <summary>
    /// True if the boundary is user defined, otherwise false.
    /// </summary>
    public bool IsUserDefined { get; set; }
  }
}
