// Small working replacement of the maker's WPF library, written from WatchView's calls.
using WtcpCommunicationLib.Com;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// The link to the target that the windows share, with the ids of the current login.
    /// </summary>
    public class CommHelper
    {
        public Communication Comm { get; set; }
        public uint TargetId { get; set; }
        public uint ConnectionId { get; set; }
        public bool IsConnected => Comm != null && Comm.IsConnected;
    }

    /// <summary>
    /// What the watch windows need of a graph.
    /// </summary>
    public interface IGraphControl
    {
        int AddGraphSerie(string name);
        void RemoveGraphSerie(int id);
        void AddPoint(int id, double x, double y);
    }
}
