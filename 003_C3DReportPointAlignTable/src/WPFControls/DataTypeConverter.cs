/*
 * Specializes the generic enum list converter for the Points DataType enum.
 */
using C3DReportPointAlignTable.Points;

namespace C3DReportPointAlignTable.WPFControls
{
    public class DataTypeConverter : EnumListConverter<C3DReportPointAlignTable.Points.DataType>
    {

    }
}
