/*
 * Removes the minimize and maximize buttons from a WPF window by clearing their two bits in the
 * Win32 window style.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace C3DReportPointAlignTable.WPFControls
{
    public class HideMinMaxButtons
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The sender must be a Window, or the cast throws.
        /// </summary>
        public static void HideMinMax(Object sender)
        {
            // The handle is zero until the window's native source exists, so this must run after
            // that point.
            var hWnd = new WindowInteropHelper((Window)sender).Handle;
            var currentStyle = GetWindowLong(hWnd, GWL_STYLE);

            // ANDing with the complements clears only these bits, so a style of 0x30001 becomes
            // 0x00001.
            SetWindowLong(hWnd, GWL_STYLE, (currentStyle & ~WS_MINIMIZEBOX & ~WS_MAXIMIZEBOX));
        }
    }
}
