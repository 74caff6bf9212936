// A small working replacement of the maker's graph control, written from WatchView's calls.
using System.Collections.Generic;
using ZedGraph;

namespace ControlLibrary
{
    /// <summary>
    /// One series of a Graph: its name and the pane it is drawn in.
    /// </summary>
    public class GraphDataSeries
    {
        private readonly Graph m_graph;

        internal GraphDataSeries(Graph graph, int id, string name, LineItem curve)
        {
            m_graph = graph;
            Id = id;
            Name = name;
            Curve = curve;
        }

        /// <summary>
        /// The series name given to Graph.AddGraphSerie.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The index of the pane the series is in (0 is the top). Setting it moves the series
        /// there, adding panes when needed; a negative index means 0.
        /// </summary>
        public int GraphIndex
        {
            get { return m_graph.GetPaneIndex(this); }
            set { m_graph.MoveSerie(this, value); }
        }

        internal int Id { get; }

        internal LineItem Curve { get; }

        // Points added since the last repaint, moved into Curve on the UI thread.
        internal List<PointPair> Pending { get; } = new List<PointPair>();
    }
}
