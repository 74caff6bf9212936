// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System.Drawing;
using Utility;
using WtcpCommunicationLib;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// One row of a watch window: the variable's name, its value as shown and logged, how it is
    /// shown, and whether it is graphed.
    /// </summary>
    public class VariableViewWrapper : ObservableObject
    {
        private readonly VariableContainer m_container;
        private readonly IGraphControl m_graph;
        private Color m_color = Color.Black;
        private bool m_bGraph;
        private int m_serieId = -1;

        public VariableViewWrapper(VariableInfo info, IGraphControl graph_control)
        {
            m_container = new VariableContainer(info);
            m_graph = graph_control;
        }

        /// <summary>
        /// "PathName.Name", or Name when there is no path.
        /// </summary>
        public static string GetName(VariableInfo info)
        {
            return string.IsNullOrWhiteSpace(info.PathName) ? info.Name : info.PathName + '.' + info.Name;
        }

        public VariableInfo Info => m_container.Info;

        public string Name => GetName(Info);

        public string Value => m_container.FormatValue();

        public VariableContainer.ViewModes ViewMode
        {
            get => m_container.ViewMode;
            set
            {
                m_container.ViewMode = value;
                OnPropertyChanged(nameof(ViewMode));
                OnPropertyChanged(nameof(Value));
            }
        }

        public string FloatFormat
        {
            get => m_container.FloatFormat;
            set
            {
                m_container.FloatFormat = value;
                OnPropertyChanged(nameof(FloatFormat));
                OnPropertyChanged(nameof(Value));
            }
        }

        public Color Color
        {
            get => m_color;
            set => SetProperty(ref m_color, value);
        }

        /// <summary>
        /// True adds a graph series named Name; false removes it again.
        /// </summary>
        public bool Graph
        {
            get => m_bGraph;
            set
            {
                if (m_bGraph == value)
                    return;
                m_bGraph = value;
                if (m_graph != null)
                {
                    if (value)
                        m_serieId = m_graph.AddGraphSerie(Name);
                    else
                        m_graph.RemoveGraphSerie(m_serieId);
                }
                OnPropertyChanged(nameof(Graph));
            }
        }

        /// <summary>
        /// Takes a newly read raw value, and graphs it at time (s) when graphed.
        /// </summary>
        internal void Update(double raw_value, double time)
        {
            m_container.RawValue = raw_value;
            OnPropertyChanged(nameof(Value));
            if (m_bGraph && m_graph != null)
                m_graph.AddPoint(m_serieId, time, raw_value);
        }
    }
}
