// Stand-in for the CAD host: jigs of Autodesk.AutoCAD.EditorInput (an entity dragged by the cursor
// while points are acquired) and the dimensions they show. Nothing is drawn: each Editor.Drag reads
// one point from the command line (see EditorInput.cs), as one click, and updates the entity.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum SamplerStatus { OK = 0, NoChange = 1, Cancel = 2 }

    [Flags]
    public enum UserInputControls
    {
        NullResponseAccepted = 8,
        Accept3dCoordinates = 128,
        AcceptOtherInputString = 2048
    }

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions(string message) : base(message) { }
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    /// <summary>Acquires the jig's input from the command line; the last answer is the drag's result.</summary>
    public class JigPrompts
    {
        private readonly Editor _editor;
        internal JigPrompts(Editor editor) { _editor = editor; }
        internal PromptPointResult LastResult { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            LastResult = _editor.GetPoint(new PromptPointOptions(options.Message) { AllowNone = (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0 });
            return LastResult;
        }
    }

    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);
        protected virtual DynamicDimensionDataCollection GetDynamicDimensionData(double dimScale) { return null; }

        internal SamplerStatus Sample(JigPrompts prompts) { return Sampler(prompts); }
        internal virtual bool ApplyUpdate() { return true; }
    }

    /// <summary>A jig that drags one entity; Update brings the entity to the last acquired input.</summary>
    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
        protected virtual bool Update() { return true; }
        internal override bool ApplyUpdate() { return Update(); }
    }

    public class DynamicDimensionData
    {
        public DynamicDimensionData(Dimension dimension, bool visible, bool hideIfValueIsZero) { Dimension = dimension; }
        public Dimension Dimension { get; }
        public bool Focal { get; set; }
        public bool Editable { get; set; }
    }

    public class DynamicDimensionDataCollection : List<DynamicDimensionData> { }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract class Dimension : Entity { }

    public class AlignedDimension : Dimension { }
}
