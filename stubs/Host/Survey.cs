// Stand-in for the CAD host: the survey COM API (Autodesk.AECC.Interop.Survey and the survey
// application and document of Autodesk.AECC.Interop.UiSurvey), the host's COM drawing database
// (Autodesk.AutoCAD.Interop.Common.AcadDatabase), and the civil side's survey objects (survey
// figures, the survey working folder). The survey database is the working folder; each survey
// project is a plain-text file "<name>.survey" in it, one point or figure a line, in the drawing
// file's syntax:
//   SurveyPoint number=1 name=P1 location=x,y,z description=TREE xp.<Name>=value ud.<Name>=value
//   SurveyFigure name=EP1 description=Edge style=Curb layer=V-EP vertices=x,y,z;x,y,z breakline=True lotline=False network=Net1
// (xp.: LandXML extended properties, ud.: user-defined ones). Drawing coordinates are the survey
// coordinates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AECC.Interop.Survey;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Interop.Common
{
    /// <summary>A drawing's database as COM objects see it.</summary>
    public interface AcadDatabase { }
}

namespace Autodesk.AECC.Interop.UiSurvey
{
    using Autodesk.AutoCAD.Interop;

    public interface AeccSurveyDocument : IAeccSurveyDocument
    {
        /// <summary>The drawing's survey database (an AeccSurveyDatabase).</summary>
        object Database { get; }
    }

    public interface AeccSurveyApplication : IAeccSurveyApplication
    {
        void Init(AcadApplication acadApplication);
    }
}

namespace Autodesk.AECC.Interop.Land
{
    /// <summary>The survey database of the drawing: the projects of the survey working folder.</summary>
    internal partial class AeccDatabase : AeccSurveyDatabase, AutoCAD.Interop.Common.AcadDatabase
    {
        public AeccSurveyProject CurrentProject => Projects.Cast<AeccSurveyProject>().FirstOrDefault(p => p.Path == AeccSurveyProject.OpenPath);

        public AeccSurveyProjects Projects
        {
            get
            {
                string folder = Civil.ApplicationServices.CivilApplication.SurveyProjects.WorkingFolder;
                return new AeccSurveyProjects(Directory.Exists(folder) ? Directory.GetFiles(folder, "*.survey").OrderBy(f => f).Select(f => new AeccSurveyProject(f)) : Enumerable.Empty<AeccSurveyProject>());
            }
        }
    }
}

namespace Autodesk.AECC.Interop.Survey
{
    public interface AeccSurveyDatabase
    {
        /// <summary>The project opened last, or null.</summary>
        AeccSurveyProject CurrentProject { get; }
        AeccSurveyProjects Projects { get; }
    }

    public class AeccSurveyProjects : IEnumerable
    {
        private readonly List<AeccSurveyProject> _projects;
        internal AeccSurveyProjects(IEnumerable<AeccSurveyProject> projects) { _projects = projects.ToList(); }
        public int Count => _projects.Count;
        public AeccSurveyProject this[int index] => _projects[index];
        public IEnumerator GetEnumerator() { return _projects.GetEnumerator(); }
    }

    /// <summary>A survey project read from its file.</summary>
    public class AeccSurveyProject
    {
        private readonly List<AeccSurveyPoint> _points = new List<AeccSurveyPoint>();
        private readonly List<AeccSurveyFigure> _figures = new List<AeccSurveyFigure>();
        private readonly List<string> _networks = new List<string>();

        internal static string OpenPath { get; private set; }

        internal AeccSurveyProject(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                DrawingRecord record = DrawingRecord.Parse(line, null);
                XProperties landXml = Properties(record, "xp."), userDefined = Properties(record, "ud.");
                if (record.Type == "SurveyPoint")
                {
                    _points.Add(new AeccSurveyPoint(int.Parse(record.Get("number")), record.Get("name"), record.Get("description"), record.GetPoint("location"), landXml, userDefined));
                }
                else if (record.Type == "SurveyFigure")
                {
                    string network = record.Get("network");
                    if (network.Length > 0 && !_networks.Contains(network)) _networks.Add(network);
                    _figures.Add(new AeccSurveyFigure(record, network.Length > 0 ? _networks.IndexOf(network) + 1 : 0, landXml));
                }
            }
        }

        public string Name { get; }
        public string Path { get; }
        public AeccSurveyFigures Figures => new AeccSurveyFigures(_figures);
        public AeccSurveyNetworks Networks => new AeccSurveyNetworks(_networks);

        /// <summary>Makes this the survey database's current project.</summary>
        public void Open() { OpenPath = Path; }

        /// <summary>The point numbers, as an int array.</summary>
        public object GetPointNumbers() { return _points.Select(p => p.Number).ToArray(); }

        public AeccSurveyPoint GetPointByNumber(int number)
        {
            return _points.FirstOrDefault(p => p.Number == number) ?? throw new ArgumentException("No survey point " + number);
        }

        private static XProperties Properties(DrawingRecord record, string prefix)
        {
            return new XProperties(record.Fields.Where(f => f.Key.StartsWith(prefix)).Select(f => new AeccSurveyXProperty(f.Key.Substring(prefix.Length), f.Value)));
        }
    }

    public class AeccSurveyXProperty
    {
        internal AeccSurveyXProperty(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public class XProperties : IEnumerable
    {
        private readonly List<AeccSurveyXProperty> _properties;
        internal XProperties(IEnumerable<AeccSurveyXProperty> properties) { _properties = properties.ToList(); }
        public IEnumerator GetEnumerator() { return _properties.GetEnumerator(); }
    }

    public class AeccSurveyLandXMLXPropertiesRoot
    {
        private readonly XProperties _items;
        internal AeccSurveyLandXMLXPropertiesRoot(XProperties items) { _items = items; }
        public XProperties GetItems() { return _items; }
    }

    public class AeccSurveyPoint
    {
        private readonly Point3d _location;

        internal AeccSurveyPoint(int number, string name, string description, Point3d location, XProperties landXml, XProperties userDefined)
        {
            Number = number;
            Name = name;
            Description = description;
            _location = location;
            LandXMLXPropertiesRoot = new AeccSurveyLandXMLXPropertiesRoot(landXml);
            UserDefinedXProperties = userDefined;
        }

        public int Number { get; }
        public string Name { get; }
        public string Description { get; }
        public AeccSurveyLandXMLXPropertiesRoot LandXMLXPropertiesRoot { get; }
        public XProperties UserDefinedXProperties { get; }

        /// <summary>The point in the drawing's coordinates, as a double array x, y, z.</summary>
        public object CalculateDrawingCoordinate(AutoCAD.Interop.Common.AcadDatabase database)
        {
            return new[] { _location.X, _location.Y, _location.Z };
        }
    }

    public class AeccSurveyFigure
    {
        private readonly List<Point3d> _vertices;
        private readonly string _description;

        internal AeccSurveyFigure(DrawingRecord record, int networkId, XProperties landXml)
        {
            Name = record.Get("name");
            _description = record.Get("description");
            Style = record.Get("style");
            Layer = record.Get("layer", "0");
            IsBreakline = record.GetBool("breakline");
            IsLotLine = record.GetBool("lotline");
            NetworkId = networkId;
            _vertices = Curve.ReadVertices(record).ToList();
            LandXMLXPropertiesRoot = new AeccSurveyLandXMLXPropertiesRoot(landXml);
        }

        public string Name { get; }
        public string Style { get; }
        public string Layer { get; }
        public bool IsBreakline { get; }
        public bool IsLotLine { get; }
        /// <summary>The figure's network (1 and up), 0 for none.</summary>
        public int NetworkId { get; }
        public AeccSurveyLandXMLXPropertiesRoot LandXMLXPropertiesRoot { get; }

        /// <summary>Adds the figure to the drawing's model space; returns its id as a native pointer (IntPtr).</summary>
        public object AddToDrawing(AutoCAD.Interop.Common.AcadDatabase database)
        {
            Database db = ((Land.AeccDatabase)database).Database;
            var figure = new Civil.DatabaseServices.SurveyFigure { Name = Name, Description = _description, Layer = Layer };
            figure.Points.AddRange(_vertices);
            db.ModelSpace.AppendEntity(figure);
            return figure.ObjectId.OldIdPtr;
        }
    }

    public class AeccSurveyFigures : IEnumerable
    {
        private readonly List<AeccSurveyFigure> _figures;
        internal AeccSurveyFigures(List<AeccSurveyFigure> figures) { _figures = figures; }
        public int Count => _figures.Count;
        public IEnumerator GetEnumerator() { return _figures.GetEnumerator(); }
    }

    public class AeccSurveyNetwork
    {
        internal AeccSurveyNetwork(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The project's networks by id (1 and up).</summary>
    public class AeccSurveyNetworks
    {
        private readonly List<string> _names;
        internal AeccSurveyNetworks(List<string> names) { _names = names; }
        public AeccSurveyNetwork this[int id] => new AeccSurveyNetwork(_names[id - 1]);
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A survey figure in the drawing: a feature line made from the survey database.</summary>
    public class SurveyFigure : FeatureLine { }
}

namespace Autodesk.Civil.ApplicationServices
{
    public class SurveyProjectCollection
    {
        private string _workingFolder;

        /// <summary>The folder holding the survey projects; unless set, the active drawing's folder.</summary>
        public string WorkingFolder
        {
            get => _workingFolder ?? Path.GetDirectoryName(AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Database.Filename ?? "");
            set => _workingFolder = value;
        }
    }
}
