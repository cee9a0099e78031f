// Stand-in for the CAD host: the editor's point monitor (Autodesk.AutoCAD.EditorInput: the event
// raised as the cursor moves, with the objects under it) and the user interaction that sets a
// modal window aside while the drawing is picked in. There is no cursor here: nothing raises the
// point monitor.
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    [Flags]
    public enum PointMonitorFlags
    {
        FromKeyboard = 0x10000
    }

    /// <summary>Where the cursor is and how the point came in.</summary>
    public class InputPointContext
    {
        private readonly FullSubentityPath[] _pickedEntities;

        public InputPointContext(FullSubentityPath[] pickedEntities, PointMonitorFlags history)
        {
            _pickedEntities = pickedEntities;
            History = history;
        }

        public PointMonitorFlags History { get; }

        /// <summary>The objects under the cursor.</summary>
        public FullSubentityPath[] GetPickedEntities() { return _pickedEntities; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        public PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
    }

    /// <summary>
    /// While it lives, the modal window is set aside so that the user can pick in the drawing.
    /// </summary>
    public sealed class EditorUserInteraction : IDisposable
    {
        public void Dispose() { }
    }
}
