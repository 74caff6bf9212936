/*
 * Adapts a ControlLibrary.Graph to IGraphControl by forwarding each call unchanged. The id
 * returned by AddGraphSerie is the one later passed to AddPoint and RemoveGraphSerie.
 */
using System.Windows;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;
using WtcpWpfLibrary;

namespace WatchViewApp
{
    public class GraphWrapper : IGraphControl
    {
        public GraphWrapper(ControlLibrary.Graph graph_control)
        {
            GraphControl = graph_control;
        }

        public int AddGraphSerie(string name)
        {
            return GraphControl.AddGraphSerie(name);
        }

        public void RemoveGraphSerie(int id)
        {
            GraphControl.RemoveGraphSerie(id);
        }

        public void AddPoint(int id, double x, double y)
        { 
            GraphControl.AddPoint(id, x, y);
        }

        public ControlLibrary.Graph GraphControl { get; private set; }
    }
}
