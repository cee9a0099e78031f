/*
 * Specializes the generic enum list converter for the Points ObjectType enum.
 */
using C3DReportPointAlignTable.Points;

namespace C3DReportPointAlignTable.WPFControls
{
    public class ObjectTypeConverter : EnumListConverter<C3DReportPointAlignTable.Points.ObjectType>
    {

    }
}
