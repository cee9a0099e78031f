// Stand-in for the CAD host: Autodesk.AutoCAD.DatabaseServices xref graph (Database.GetHostDwgXrefGraph):
// the host drawing's node leads to one node per xref block, resolved when its drawing file is found.
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum XrefStatus { Resolved, FileNotFound }

    public class GraphNode
    {
        internal List<GraphNode> Outgoing { get; } = new List<GraphNode>();

        public int NumOut => Outgoing.Count;
        public GraphNode Out(int index) { return Outgoing[index]; }
    }

    public class XrefGraphNode : GraphNode
    {
        internal XrefGraphNode(ObjectId blockTableRecordId, Database database) { BlockTableRecordId = blockTableRecordId; Database = database; }

        public ObjectId BlockTableRecordId { get; }
        /// <summary>The xref's drawing; null when its file is not found.</summary>
        public Database Database { get; }
        public XrefStatus XrefStatus => Database != null ? XrefStatus.Resolved : XrefStatus.FileNotFound;
    }

    public class XrefGraph
    {
        internal XrefGraph(GraphNode rootNode) { RootNode = rootNode; }

        public GraphNode RootNode { get; }
    }
}
