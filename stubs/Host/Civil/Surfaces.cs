// Stand-in for the CAD host: the civil surfaces of Autodesk.Civil.DatabaseServices (TIN surfaces
// with their named breaklines, each given by its 3D vertices). In the drawing file: TinSurface
// name= description= and one breakline=Name:x,y,z;x,y,z;... per breakline.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.Civil.DatabaseServices
{
    public abstract class Surface : Entity
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";

        internal override void WriteFields(DrawingRecord record)
        {
            record.Set("name", Name);
            record.Set("description", Description);
        }

        internal override void ReadFields(DrawingRecord record)
        {
            Name = record.Get("name");
            Description = record.Get("description");
        }
    }

    /// <summary>A line the surface's triangles follow, through its vertices in order.</summary>
    public class SurfaceBreakline
    {
        public string Name { get; set; } = "";
        public List<Point3d> Vertices { get; } = new List<Point3d>();
    }

    public class TinSurface : Surface
    {
        public List<SurfaceBreakline> Breaklines { get; } = new List<SurfaceBreakline>();

        internal override void WriteFields(DrawingRecord record)
        {
            base.WriteFields(record);
            foreach (SurfaceBreakline breakline in Breaklines)
            {
                record.Add("breakline", breakline.Name + ":" + string.Join(";", breakline.Vertices.Select(DrawingRecord.FormatPoint)));
            }
        }

        /// <summary>The name is what stands before the last colon, so names may hold colons.</summary>
        internal override void ReadFields(DrawingRecord record)
        {
            base.ReadFields(record);
            foreach (string text in record.GetAll("breakline"))
            {
                int colon = text.LastIndexOf(':');
                var breakline = new SurfaceBreakline { Name = text.Substring(0, colon) };
                breakline.Vertices.AddRange(text.Substring(colon + 1).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(DrawingRecord.ParsePoint));
                Breaklines.Add(breakline);
            }
        }
    }
}
