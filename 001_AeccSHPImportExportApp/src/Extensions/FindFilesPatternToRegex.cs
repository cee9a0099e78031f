using System.Text.RegularExpressions;

namespace AeccSHPImportExportApp.Extensions
{
    /// <summary>
    /// Turns a file-search pattern into a regular expression: * is any run of characters, ? one
    /// character, everything else literal; the whole name must match, ignoring case.
    /// </summary>
    public static class FindFilesPatternToRegex
    {
        public static Regex Convert(string pattern)
        {
            string regex = "^" + Regex.Escape(pattern.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return new Regex(regex, RegexOptions.IgnoreCase);
        }
    }
}
