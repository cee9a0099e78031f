// Stand-in for the CAD host: task dialogs and the ribbon's component manager (Autodesk.Windows),
// and the main window (Autodesk.AutoCAD.Windows.Window). There is no screen: a task dialog prints
// its instruction and buttons and reads the answer as the command line does, one line holding the
// id of the button clicked, followed by " v" to tick the verification box; an empty line or the end
// of input closes it without a button. The component manager raises its tooltip event when a
// tooltip opens, which here nothing does.
using System;
using System.Collections.Generic;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>Raised with the tooltip (sender) that the host is opening.</summary>
        public static event EventHandler ToolTipOpened;
    }

    /// <summary>The code names the warning icon both ways.</summary>
    public enum TaskDialogIcon
    {
        Warning,
        TaskDialogIconWarning = Warning
    }

    public enum TaskDialogNotification
    {
        ButtonClicked,
        VerificationClicked,
        Destroyed
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; }
        public string Text { get; }
    }

    /// <summary>The dialog while it shows, as the callback receives it.</summary>
    public class ActiveTaskDialog
    {
    }

    public class TaskDialogCallbackArgs : EventArgs
    {
        public TaskDialogNotification Notification { get; internal set; }
        public int ButtonId { get; internal set; }
    }

    public delegate bool TaskDialogCallback(ActiveTaskDialog taskDialog, TaskDialogCallbackArgs args, object callbackData);

    public class TaskDialog
    {
        public int Width { get; set; }
        public string WindowTitle { get; set; }
        public string MainInstruction { get; set; }
        public bool UseCommandLinks { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public bool CanBeMinimized { get; set; }
        public bool AllowDialogCancellation { get; set; }
        public string VerificationText { get; set; }
        public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();
        public TaskDialogCallback Callback { get; set; }

        /// <summary>
        /// Shows the dialog and tells the callback what the user did: the verification box, the
        /// button clicked, then the dialog's end.
        /// </summary>
        public void Show(IntPtr hwndOwner)
        {
            Console.WriteLine("\n[" + WindowTitle + "] " + MainInstruction);
            foreach (TaskDialogButton button in Buttons)
            {
                Console.WriteLine("  " + button.Id + ": " + button.Text);
            }
            if (!string.IsNullOrEmpty(VerificationText))
            {
                Console.WriteLine("  v: " + VerificationText);
            }
            string line = Console.In.ReadLine();
            Console.WriteLine(line ?? "");
            string[] answer = (line ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var activeDialog = new ActiveTaskDialog();
            if (answer.Length > 1 && answer[1] == "v")
            {
                Callback?.Invoke(activeDialog, new TaskDialogCallbackArgs { Notification = TaskDialogNotification.VerificationClicked }, null);
            }
            if (answer.Length > 0 && int.TryParse(answer[0], out int id) && Buttons.Exists(b => b.Id == id))
            {
                Callback?.Invoke(activeDialog, new TaskDialogCallbackArgs { Notification = TaskDialogNotification.ButtonClicked, ButtonId = id }, null);
            }
            Callback?.Invoke(activeDialog, new TaskDialogCallbackArgs { Notification = TaskDialogNotification.Destroyed }, null);
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; there is none here, so its handle is zero.</summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}
