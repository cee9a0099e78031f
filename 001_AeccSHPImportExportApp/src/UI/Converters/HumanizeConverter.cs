using C3DReportPointAlignTable.Extensions;

namespace AeccSHPImportExportApp.UI.Converters
{
    /// <summary>
    /// Turns an enum or member name into words for display, through 003's AddSpaces:
    /// "GreaterThan" gives "Greater Than".
    /// </summary>
    public class HumanizeConverter
    {
        public string Humanize(string name)
        {
            return name.AddSpaces();
        }
    }
}
