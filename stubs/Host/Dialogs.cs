// Stand-in for the CAD host: task dialogs (Autodesk.Windows.TaskDialog) and the host's main window
// (Autodesk.AutoCAD.Windows.Window, the owner handed to dialogs). A task dialog is asked on the
// command line: it prints its instruction and buttons and reads the chosen button's id from
// standard input; an empty line or end of input closes it without a button.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Windows
{
    public enum TaskDialogIcon { TaskDialogIconWarning = 1 }

    public enum TaskDialogNotification { ButtonClicked = 2 }

    public class TaskDialogButton
    {
        public TaskDialogButton(int id, string text) { Id = id; Text = text; }
        public int Id { get; }
        public string Text { get; }
    }

    public class TaskDialogCallbackArgs : EventArgs
    {
        internal TaskDialogCallbackArgs(TaskDialogNotification notification, int buttonId) { Notification = notification; ButtonId = buttonId; }
        public TaskDialogNotification Notification { get; }
        public int ButtonId { get; }
    }

    /// <summary>The dialog while it is shown, as its callback sees it.</summary>
    public class ActiveTaskDialog { }

    public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object callbackData);

    public class TaskDialog
    {
        public int Width { get; set; }
        public string WindowTitle { get; set; } = "";
        public string MainInstruction { get; set; } = "";
        public bool UseCommandLinks { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool CanBeMinimized { get; set; }
        public bool AllowDialogCancellation { get; set; }
        public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();
        public TaskDialogCallback Callback { get; set; }

        /// <summary>Asks for a button; the callback hears of the button clicked.</summary>
        public void Show(IntPtr hWndOwner)
        {
            Console.Write("\n" + WindowTitle + ": " + MainInstruction);
            foreach (TaskDialogButton button in Buttons) Console.Write("\n  [" + button.Id + "] " + button.Text);
            Console.Write("\nButton: ");
            string line = Console.In.ReadLine();
            Console.WriteLine(line ?? "");
            if (int.TryParse(line?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) && Buttons.Exists(b => b.Id == id))
            {
                Callback?.Invoke(new ActiveTaskDialog(), new TaskDialogCallbackArgs(TaskDialogNotification.ButtonClicked, id), null);
            }
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A host window, known by its handle.</summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}
