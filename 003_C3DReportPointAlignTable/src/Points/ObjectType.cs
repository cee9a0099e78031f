/*
 * Source object kinds numbered from 1: point, alignment, property set, UDP.
 */
namespace C3DReportPointAlignTable.Points
{
  public enum ObjectType
  {
    Point = 1,
    Alignment = 2,
    PropertySet = 3,
    UDP = 4,
  };
}
