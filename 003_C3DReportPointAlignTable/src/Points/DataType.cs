/*
 * Separates a point from three numbered alignment slots, valued 0 to 3.
 */
namespace C3DReportPointAlignTable.Points
{
  public enum DataType
  {
    Point = 0,
    Alignment1=1,
    Alignment2=2,
    Alignment3=3
  };
}
