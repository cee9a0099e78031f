using System.Text;

namespace AeccSHPImportExportApp.UI.Converters
{
    /// <summary>
    /// Turns an enum or member name into words for display: "GreaterThan" gives "Greater Than",
    /// "Not_Null" gives "Not Null".
    /// </summary>
    public class HumanizeConverter
    {
        public string Humanize(string name)
        {
            var words = new StringBuilder();
            foreach (char c in name.Replace('_', ' '))
            {
                if (char.IsUpper(c) && words.Length > 0 && words[words.Length - 1] != ' ')
                {
                    words.Append(' ');
                }
                words.Append(c);
            }
            return words.ToString().Trim();
        }
    }
}
