// Stand-in for the CAD host: Autodesk.AutoCAD.EditorInput (the command line). Each prompt prints its
// message and reads its answer from standard input: objects by their hexadecimal handle (a selection
// takes several on one line), points as x,y[,z]. An empty line answers None where the prompt allows
// it; end of input or *Cancel* cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        None = 5000,
        Error = -5001,
        Cancel = -5002,
        OK = 5100,
        Keyword = -5005,
        Other = 5028
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<KeyValuePair<Type, bool>> AllowedClasses = new List<KeyValuePair<Type, bool>>();
        internal string RejectMessage = "";

        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        /// <summary>
        /// No order is checked here; in AutoCAD, AddAllowedClass throws unless SetRejectMessage was
        /// called before it.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch) { AllowedClasses.Add(new KeyValuePair<Type, bool>(type, exactMatch)); }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "\nSelect objects: ";
        public string MessageForRemoval { get; set; } = "\nRemove objects: ";
        public bool AllowDuplicates { get; set; }
        public bool SingleOnly { get; set; }
        public bool SelectEverythingInAperture { get; set; }
    }

    public class PickPointDescriptor
    {
        internal PickPointDescriptor(Point3d pointOnLine) { PointOnLine = pointOnLine; }
        public Point3d PointOnLine { get; }
    }

    /// <summary>An object of a selection, as it was selected.</summary>
    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    /// <summary>Picked by a point: the command line names the object by handle, the pick point is its start.</summary>
    public class PickPointSelectedObject : SelectedObject
    {
        internal PickPointSelectedObject(ObjectId id, Point3d pick) : base(id) { PickPoint = new PickPointDescriptor(pick); }
        public PickPointDescriptor PickPoint { get; }
    }

    public class FenceSelectedObject : SelectedObject
    {
        private readonly PickPointDescriptor[] _points;
        internal FenceSelectedObject(ObjectId id, PickPointDescriptor[] points) : base(id) { _points = points; }
        public PickPointDescriptor[] GetIntersectionPoints() { return _points; }
    }

    public class CrossingOrWindowSelectedObject : SelectedObject
    {
        private readonly PickPointDescriptor[] _points;
        internal CrossingOrWindowSelectedObject(ObjectId id, PickPointDescriptor[] points) : base(id) { _points = points; }
        public PickPointDescriptor[] GetPickPoints() { return _points; }
    }

    public class SelectionFilter
    {
        public SelectionFilter(TypedValue[] value) { Value = value; }
        public TypedValue[] Value { get; }
    }

    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly ObjectId[] _ids;
        private readonly Dictionary<ObjectId, Point3d> _picks = new Dictionary<ObjectId, Point3d>();
        internal SelectionSet(ObjectId[] ids) { _ids = ids; }
        internal SelectionSet(ObjectId[] ids, Dictionary<ObjectId, Point3d> picks) : this(ids) { _picks = picks; }
        public int Count => _ids.Length;
        public ObjectId[] GetObjectIds() { return _ids.ToArray(); }

        /// <summary>Objects named on the command line count as picked at the point given with them (handle@x,y), else at their start point.</summary>
        public IEnumerator<SelectedObject> GetEnumerator()
        {
            // Every object comes back as a PickPointSelectedObject, even from SelectFence, so a
            // test for FenceSelectedObject or CrossingOrWindowSelectedObject never matches here;
            // in AutoCAD the class follows how each object was selected.
            return _ids.Select(id => (SelectedObject)new PickPointSelectedObject(id, _picks.TryGetValue(id, out Point3d pick) ? pick : id.Target is Curve c ? c.StartPoint : Point3d.Origin)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class PromptResult
    {
        protected PromptResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status) { Value = value; }
        public SelectionSet Value { get; }
    }

    public class PromptNestedEntityOptions : PromptOptions
    {
        public PromptNestedEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }

    /// <summary>A picked object with the block references holding it, innermost first (none for a model-space pick).</summary>
    public class PromptNestedEntityResult : PromptEntityResult
    {
        private readonly ObjectId[] _containers;
        internal PromptNestedEntityResult(PromptStatus status, ObjectId id, ObjectId[] containers = null) : base(status, id) { _containers = containers ?? new ObjectId[0]; }
        public ObjectId[] GetContainers() { return _containers.ToArray(); }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status) { Value = value; }
        public double Value { get; }
    }

    public class Editor
    {
        private readonly Document _document;
        private ViewTableRecord _view = new ViewTableRecord { CenterPoint = new Point2d(0, 0), Width = 100, Height = 100 };

        internal Editor(Document document) { _document = document; }

        public Document Document => _document;
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        private ObjectId[] _impliedSelection = new ObjectId[0];

        /// <summary>Sets the pick-first selection.</summary>
        public void SetImpliedSelection(ObjectId[] selectedObjects) { _impliedSelection = selectedObjects ?? new ObjectId[0]; }

        public PromptSelectionResult SelectImplied()
        {
            return _impliedSelection.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(_impliedSelection));
        }

        /// <summary>Every model-space entity that passes the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            ObjectId[] ids = _document.Database.ModelSpace.Entities.Where(e => !e.IsErased && Passes(e, filter)).Select(e => e.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>The model-space curves that cross the fence (plan view).</summary>
        public PromptSelectionResult SelectFence(Point3dCollection fence)
        {
            if (fence.Count < 2) return new PromptSelectionResult(PromptStatus.Error, null);
            // Only curves are tested, in plan and against every model-space curve; AutoCAD's fence
            // takes entities of any kind that it crosses.
            ObjectId[] ids = _document.Database.ModelSpace.Entities.OfType<Curve>().Where(c => !c.IsErased && Crosses(c, fence)).Select(c => c.ObjectId).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        /// <summary>
        /// A nested pick names the block references from the outermost in, then the object, by
        /// handle: "1A/2F" is object 2F of the block (or xref drawing) that reference 1A shows.
        /// </summary>
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Message);
                if (answer == null) return new PromptNestedEntityResult(PromptStatus.Cancel, ObjectId.Null);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptNestedEntityResult(PromptStatus.None, ObjectId.Null);
                    continue;
                }
                var containers = new List<ObjectId>();
                Database db = _document.Database;
                ObjectId id = ObjectId.Null;
                foreach (string handle in answer.Split('/'))
                {
                    if (id.Target is BlockReference reference)
                    {
                        containers.Insert(0, id);
                        var block = (BlockTableRecord)reference.BlockTableRecord.Target;
                        db = block.IsFromExternalReference ? block.GetXrefDatabase(false) : block.Database;
                    }
                    id = db == null ? ObjectId.Null : FindObject(db, handle);
                }
                if (!id.IsNull && id.Target is Entity) return new PromptNestedEntityResult(PromptStatus.OK, id, containers.ToArray());
                WriteMessage("\n*Invalid selection*");
            }
        }

        public PromptDoubleResult GetDistance(string message)
        {
            while (true)
            {
                string answer = Ask(message);
                if (answer == null) return new PromptDoubleResult(PromptStatus.Cancel, 0);
                // Only a typed number is taken; two picked points, which AutoCAD also accepts and
                // measures between, are rejected with the message below.
                if (double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return new PromptDoubleResult(PromptStatus.OK, d);
                WriteMessage("\nRequires numeric distance or two points.");
            }
        }
        /// <summary>
        /// Always the null id here; in AutoCAD it is the id of the viewport that is current.
        /// </summary>
        public ObjectId CurrentViewportObjectId => ObjectId.Null;

        /// <summary>The view shown (a square 100 drawing units wide at start); a copy is handed out.</summary>
        public ViewTableRecord GetCurrentView() { return Copy(_view); }

        public void SetCurrentView(ViewTableRecord value) { _view = Copy(value); }

        private static ViewTableRecord Copy(ViewTableRecord view)
        {
            return new ViewTableRecord { CenterPoint = view.CenterPoint, Width = view.Width, Height = view.Height, Target = view.Target, ViewDirection = view.ViewDirection, ViewTwist = view.ViewTwist };
        }

        /// <summary>Raised as the cursor moves over the drawing (see PointMonitor.cs).</summary>
        public event PointMonitorEventHandler PointMonitor;

        /// <summary>Raised when the command line waits idle for the next command (never raised here).</summary>
        public event EventHandler EnteringQuiescentState;

        /// <summary>Picking objects under the cursor is always on here.</summary>
        public void TurnForcedPickOn() { }

        /// <summary>Sets the modal window aside while the drawing is picked in; disposing brings it back.</summary>
        public EditorUserInteraction StartUserInteraction(System.Windows.Window modalWindow) { return new EditorUserInteraction(); }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Message);
                if (answer == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptEntityResult(PromptStatus.None, ObjectId.Null);
                    continue;
                }
                ObjectId id = FindObject(answer);
                if (id.IsNull || !(id.Target is Entity))
                {
                    WriteMessage("\n*Invalid selection*");
                    continue;
                }
                // Locked layers are not checked, so AllowObjectOnLockedLayer changes nothing here;
                // in AutoCAD an entity on a locked layer is rejected unless it is true.
                Type type = id.Target.GetType();
                if (options.AllowedClasses.Count > 0 && !options.AllowedClasses.Any(c => c.Value ? c.Key == type : c.Key.IsAssignableFrom(type)))
                {
                    WriteMessage(options.RejectMessage);
                    continue;
                }
                return new PromptEntityResult(PromptStatus.OK, id);
            }
        }

        /// <summary>
        /// Objects by handle, several on one line; "handle@x,y" picks the object at that point. An
        /// empty line is Enter (a key press the host's message filters see); Enter or a line with
        /// nothing that passes the filter answers None.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // One line ends the prompt, whereas AutoCAD keeps asking and adds to the selection
            // until Enter is pressed.
            string answer = Ask(options.MessageForAdding);
            if (answer == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            if (answer.Length == 0) PressEnter();
            var picks = new Dictionary<ObjectId, Point3d>();
            // Distinct drops repeats whatever AllowDuplicates says, and SingleOnly does not stop
            // at one object; in AutoCAD, SingleOnly ends the prompt after the first pick.
            ObjectId[] ids = answer.Split(new[] { ' ', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(token =>
                {
                    string[] parts = token.Split('@');
                    ObjectId id = FindObject(parts[0]);
                    if (parts.Length > 1 && !id.IsNull && ParsePoint(parts[1]) is Point3d pick) picks[id] = pick;
                    return id;
                })
                .Where(id => !id.IsNull && id.Target is Entity && Passes((Entity)id.Target, filter))
                .Distinct()
                .ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.None, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids, picks));
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Message);
                if (answer == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (answer.Length == 0)
                {
                    if (options.AllowNone) return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                    continue;
                }
                Point3d? point = ParsePoint(answer);
                if (point == null)
                {
                    WriteMessage("\nPoint or option keyword required.");
                    continue;
                }
                return new PromptPointResult(PromptStatus.OK, point.Value);
            }
        }

        /// <summary>Drags the jig for one click: one point is acquired and, when accepted, the jig updated.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            SamplerStatus status = jig.Sample(prompts);
            PromptPointResult result = prompts.LastResult;
            if (result == null || result.Status != PromptStatus.OK) return result ?? new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
            if (status == SamplerStatus.Cancel) return new PromptPointResult(PromptStatus.Cancel, result.Value);
            if (status == SamplerStatus.OK) jig.ApplyUpdate();
            return result;
        }

        #region Stand-in internals

        private static bool Crosses(Curve curve, Point3dCollection fence)
        {
            var pts = curve.GetProjectedCurve(new Plane(Point3d.Origin, Vector3d.ZAxis), Vector3d.ZAxis);
            // Only whole parameters are sampled, so the path is chords between them: an EndParam
            // of 2.5 gives points at 0, 1 and 2 and the last half unit is never tested, while
            // AutoCAD tests the curve itself.
            var path = Enumerable.Range(0, (int)pts.EndParam + 1).Select(i => pts.GetPointAtParameter(i)).ToList();
            for (int i = 0; i + 1 < path.Count; i++)
            {
                for (int j = 0; j + 1 < fence.Count; j++)
                {
                    if (SegmentsCross(path[i], path[i + 1], fence[j], fence[j + 1])) return true;
                }
            }
            return false;
        }

        private static bool SegmentsCross(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double Side(Point3d p, Point3d q, Point3d r) => (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
            return Side(a, b, c) * Side(a, b, d) <= 0 && Side(c, d, a) * Side(c, d, b) <= 0;
        }

        /// <summary>Prints the prompt and reads one line; null at end of input or on *Cancel*.</summary>
        private static string Ask(string message)
        {
            Console.Write(message);
            string line = Console.In.ReadLine();
            Console.WriteLine(line ?? "");
            if (line == null || line.Trim().Equals("*Cancel*", StringComparison.OrdinalIgnoreCase)) return null;
            return line.Trim();
        }

        private ObjectId FindObject(string handleText) { return FindObject(_document.Database, handleText); }

        private static ObjectId FindObject(Database db, string handleText)
        {
            if (!long.TryParse(handleText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long handle)) return ObjectId.Null;
            ObjectId id = db.GetObjectId(false, new Handle(handle), 0);
            return id.IsErased ? ObjectId.Null : id;
        }

        /// <summary>x,y[,z]; null when the text is not a point.</summary>
        private static Point3d? ParsePoint(string text)
        {
            double[] v = text.Split(',').Select(s => double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : double.NaN).ToArray();
            if (v.Length < 2 || v.Length > 3 || v.Any(double.IsNaN)) return null;
            return new Point3d(v[0], v[1], v.Length > 2 ? v[2] : 0);
        }

        /// <summary>The Enter key as the host's message loop sees it: offered to the message filters.</summary>
        private static void PressEnter()
        {
            var message = System.Windows.Forms.Message.Create(IntPtr.Zero, 0x100, (IntPtr)System.Windows.Forms.Keys.Enter, IntPtr.Zero);
            System.Windows.Forms.Application.FilterMessage(ref message);
        }

        /// <summary>Applies the filter's entity-type (0) and layer (8) codes; names may hold * and ? and be comma separated.
        /// Codes between the operators "&lt;OR" and "OR&gt;" (-4) pass when any of them does.</summary>
        private static bool Passes(Entity entity, SelectionFilter filter)
        {
            if (filter == null) return true;
            bool inOr = false, anyInOr = false;
            foreach (TypedValue tv in filter.Value)
            {
                if (tv.TypeCode == -4)
                {
                    string op = Convert.ToString(tv.Value).ToUpperInvariant();
                    if (op == "<OR") { inOr = true; anyInOr = false; }
                    else if (op == "OR>") { inOr = false; if (!anyInOr) return false; }
                    continue;
                }
                // Group codes other than 0 and 8 are skipped and so never reject, as are -4
                // operators other than <OR and OR>; AutoCAD applies every code and also handles
                // <AND, <NOT and <XOR.
                string actual = tv.TypeCode == 0 ? Autodesk.AutoCAD.Runtime.RXClass.GetClass(entity.GetType()).DxfName : tv.TypeCode == 8 ? entity.Layer : null;
                if (actual == null) continue;
                // Only * and ? act as wildcards here; AutoCAD's wildcard matching also gives
                // meaning to #, @, ~ and brackets, which match themselves here.
                bool any = Convert.ToString(tv.Value).Split(',').Any(pattern =>
                    System.Text.RegularExpressions.Regex.IsMatch(actual, "^" + System.Text.RegularExpressions.Regex.Escape(pattern.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                if (inOr) anyInOr |= any;
                else if (!any) return false;
            }
            return true;
        }

        #endregion
    }
}
