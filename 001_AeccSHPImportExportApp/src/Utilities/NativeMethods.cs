using C3DReportPointAlignTable.WPFControls;

namespace AeccSHPImportExportApp.Utilities
{
    /// <summary>
    /// Window calls into the operating system, shared with part 003.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Removes the minimize and maximize buttons of a window that has its handle (from
        /// SourceInitialized on).
        /// </summary>
        public static void HideMinMax(this object window)
        {
            HideMinMaxButtons.HideMinMax(window);
        }
    }
}
