// Stand-in for the CAD host: more of the property-set API (Autodesk.Aec.DatabaseServices
// classifications, unit types and space boundaries; list definitions of
// Autodesk.Aec.PropertyData.DatabaseServices).
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.DatabaseServices
{
    public enum AutomaticSpaceBoundary { NotAutomatic = 0, Automatic = 1, ByStyle = 2 }

    /// <summary>The unit a real-number property is shown in; converts to and from the definition's UnitsValue.</summary>
    public class UnitType
    {
        public BuiltInType Type { get; set; } = BuiltInType.Unitless;

        public static implicit operator UnitType(UnitsValue value) { return value == null ? null : new UnitType { Type = value.Type }; }
        public static implicit operator UnitsValue(UnitType value) { return value == null ? null : new UnitsValue { Type = value.Type }; }
    }

    public class Classification
    {
        public string Name { get; set; } = "";
        public string AlternateName { get; set; } = "";
        public string LocalizedName { get; set; } = "";
        public AutomaticSpaceBoundary AutomaticallyBoundSpaces { get; set; }
        public bool IsLocked { get; set; }
        public string Keynote { get; set; } = "";
        public string KeynoteValue { get; set; } = "";
        public ClassificationCollection Classifications { get; } = new ClassificationCollection();
    }

    public class ClassificationCollection : IEnumerable<Classification>
    {
        internal readonly List<Classification> Items = new List<Classification>();
        public int Count => Items.Count;
        public IEnumerator<Classification> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace Autodesk.Aec.PropertyData.DatabaseServices
{
    using Autodesk.Aec.DatabaseServices;

    /// <summary>A list of values a property may take.</summary>
    public class ListDefinition : DBObject
    {
        public string Name { get; set; } = "";
        public string AlternateName { get; set; } = "";
        public string LocalizedName => Name;
        public bool AllowToVary { get; set; }
        public bool AppliesToAll { get; set; }
        public StringCollection AppliesToFilter { get; set; } = new StringCollection();
        public AutomaticSpaceBoundary AutomaticallyBoundSpaces { get; set; }
        public ClassificationCollection Classifications { get; } = new ClassificationCollection();
        public bool IsLocked { get; set; }
        public string Keynote { get; set; } = "";
        public string KeynoteValue { get; set; } = "";

        /// <summary>
        /// Both methods do nothing in this stub, so a new list definition keeps the starting values
        /// of its properties above; in the AEC API they set the standard values and the drawing's
        /// default values.
        /// </summary>
        public void SetToStandard(Database db) { }
        public void SubSetDatabaseDefaults(Database db) { }
    }
}
