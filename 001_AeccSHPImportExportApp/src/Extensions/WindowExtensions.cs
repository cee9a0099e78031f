/*
 * WPF helpers that report held multi-select modifier keys, force a pending render pass, and check
 * a control tree for validation errors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace AeccSHPImportExportApp.Extensions
{
    public static class WindowExtensions
    {
        /// <summary>
        /// True while either Ctrl or either Shift key is down. The window argument is not read.
        /// </summary>
        public static bool IsUserMultiSelect(this Window wndw)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ||
                Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                return true;
            }
            return false;
        }
        private static Action EmptyDelegate = delegate () { };
        public static void Refresh(this UIElement uiElement)
        {
            if (uiElement == null)
            {
                return;
            }
            // Invokes an empty delegate at Render priority. This blocks until the dispatcher has
            // run queued work at that priority or higher, so UI changes are painted during long
            // work on the UI thread.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }
        public static bool IsValid(this DependencyObject obj)
        {
            // The dependency object is valid if it has no errors and all
            // of its children (that are dependency objects) are error-free.
            return !Validation.GetHasError(obj) && LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().All(IsValid);
        }
    }
}
