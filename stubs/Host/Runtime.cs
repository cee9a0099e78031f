// Stand-in for the CAD host: Autodesk.AutoCAD.Runtime (plug-in entry points, command attributes,
// the host's exception and runtime classes).
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 2
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
        /// <summary>
        /// In this stub the flags argument is dropped and the attribute has no Flags property,
        /// while the host's CommandMethodAttribute keeps the flags it is given in Flags.
        /// </summary>
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public enum ErrorStatus
    {
        OK = 0,
        NullObjectId,
        WasErased,
        WasOpenForUndo,
        KeyNotFound,
        DuplicateKey,
        InvalidInput,
        NoActiveTransactions,
        PointNotOnEntity,
        NotApplicable
    }

    /// <summary>The host's exception, carrying an error status.</summary>
    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }

    public class RXObject : IDisposable
    {
        public static RXClass GetClass(Type type) { return RXClass.GetClass(type); }
        public virtual void Dispose() { }
    }

    /// <summary>
    /// Runtime class of a host object: Name is the type name and DxfName its upper-case form, except for
    /// the classes whose host names the plug-ins compare with text (points, polylines, feature lines).
    /// </summary>
    public class RXClass : RXObject
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> HostNames = new System.Collections.Generic.Dictionary<string, string>
        {
            ["CogoPoint"] = "AeccDbCogoPoint", ["DBPoint"] = "AcDbPoint"
        };
        private static readonly System.Collections.Generic.Dictionary<string, string> DxfNames = new System.Collections.Generic.Dictionary<string, string>
        {
            ["CogoPoint"] = "AECC_COGO_POINT", ["FeatureLine"] = "AECC_FEATURE_LINE", ["SurveyFigure"] = "AECC_SVFIGURE", ["DBPoint"] = "POINT",
            ["Polyline"] = "LWPOLYLINE", ["Polyline2d"] = "POLYLINE", ["Polyline3d"] = "POLYLINE"
        };

        private RXClass(Type type) { ManagedType = type; }
        public Type ManagedType { get; }
        public string Name => HostNames.TryGetValue(ManagedType.Name, out string name) ? name : ManagedType.Name;
        public string DxfName => DxfNames.TryGetValue(ManagedType.Name, out string name) ? name : ManagedType.Name.ToUpperInvariant();
        private static readonly System.Collections.Generic.Dictionary<Type, RXClass> _classes = new System.Collections.Generic.Dictionary<Type, RXClass>();
        /// <summary>One runtime class object per type, as the host has, so classes also compare by reference.</summary>
        public new static RXClass GetClass(Type type)
        {
            if (type == null) return null;
            if (!_classes.TryGetValue(type, out RXClass rxClass)) _classes[type] = rxClass = new RXClass(type);
            return rxClass;
        }
        public bool IsDerivedFrom(RXClass other) { return other != null && other.ManagedType.IsAssignableFrom(ManagedType); }
        public override bool Equals(object obj) { return obj is RXClass c && c.ManagedType == ManagedType; }
        public override int GetHashCode() { return ManagedType.GetHashCode(); }
    }
}
