using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using static Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AeccSHPImportExportApp.Jigs
{
    /// <summary>
    /// Drags a polyline point by point: the last vertex follows the cursor and each picked point
    /// fixes it. Enter ends the polyline, which is then closed.
    /// </summary>
    public class BulgePolyJig : EntityJig
    {
        private Point3d _tempPoint;

        public BulgePolyJig() : base(new Polyline())
        {
            Polyline.SetDatabaseDefaults();
            // The vertex that follows the cursor.
            Polyline.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
        }

        private Polyline Polyline => (Polyline)Entity;

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            bool isFirst = Polyline.NumberOfVertices == 1;
            var jigOpts = new JigPromptPointOptions(isFirst ? $"\n{Properties.Resources.Specify_start_point_}" : $"\n{Properties.Resources.Specify_next_point_}");
            jigOpts.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;
            if (!isFirst)
            {
                jigOpts.BasePoint = Polyline.GetPoint3dAt(Polyline.NumberOfVertices - 2);
                jigOpts.UseBasePoint = true;
            }
            var res = prompts.AcquirePoint(jigOpts);
            if (res.Status != PromptStatus.OK) return SamplerStatus.Cancel;
            if (res.Value == _tempPoint) return SamplerStatus.NoChange;
            _tempPoint = res.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            Polyline.SetPointAt(Polyline.NumberOfVertices - 1, new Point2d(_tempPoint.X, _tempPoint.Y));
            return true;
        }

        /// <summary>
        /// Draws the polyline and adds it, closed, to model space. Returns ObjectId.Null when the
        /// user cancels or gives fewer than three points.
        /// </summary>
        public static ObjectId RunBulgePolyJig()
        {
            var doc = DocumentManager.MdiActiveDocument;
            var jig = new BulgePolyJig();
            PromptResult res;
            while ((res = doc.Editor.Drag(jig)).Status == PromptStatus.OK)
            {
                jig.Polyline.AddVertexAt(jig.Polyline.NumberOfVertices, new Point2d(jig._tempPoint.X, jig._tempPoint.Y), 0, 0, 0);
            }
            // The vertex that followed the cursor when Enter was pressed is not part of the
            // boundary.
            jig.Polyline.RemoveVertexAt(jig.Polyline.NumberOfVertices - 1);
            if (res.Status != PromptStatus.None || jig.Polyline.NumberOfVertices < 3)
            {
                jig.Polyline.Dispose();
                return ObjectId.Null;
            }

            jig.Polyline.Closed = true;
            var db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                ObjectId plineId = modelSpace.AppendEntity(jig.Polyline);
                tr.AddNewlyCreatedDBObject(jig.Polyline, true);
                tr.Commit();
                return plineId;
            }
        }
    }
}
