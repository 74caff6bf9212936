// A small working replacement of the maker's graph control, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using ZedGraph;

namespace ControlLibrary
{
    /// <summary>
    /// Shows time series in one or more panes stacked vertically over one shared time axis in
    /// seconds. Points may be added from any thread; the control repaints on its own thread.
    /// </summary>
    public class Graph : UserControl
    {
        private const int MAX_POINTS = 100000;
        private const int MAX_PANES = 16;
        private static readonly Color[] m_palette = { Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown };

        private readonly object m_lock = new object();
        private readonly List<GraphDataSeries> m_series = new List<GraphDataSeries>();
        private readonly LockedZedGraphControl m_zed;
        private readonly Timer m_timer;
        private int m_nextId = 1;
        private bool m_moveable;
        private bool m_changed = true;
        private bool m_layoutChanged = true;

        /// <summary>
        /// Creates the graph with one empty pane showing 0 to 10 s.
        /// </summary>
        public Graph()
        {
            m_zed = new LockedZedGraphControl(m_lock);
            m_zed.Dock = DockStyle.Fill;
            m_zed.AllowDrop = true;
            m_zed.IsSynchronizeXAxes = true;
            m_zed.IsEnableVPan = false;
            m_zed.IsEnableVZoom = false;
            m_zed.MasterPane.Title.IsVisible = false;
            m_zed.MasterPane.PaneList.Clear();
            m_zed.MasterPane.Add(CreatePane());
            m_zed.ContextMenuBuilder += OnContextMenuBuilder;
            m_zed.DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
            m_zed.DragDrop += OnDragDrop;
            Controls.Add(m_zed);
            AllowDrop = true;
            DataSeries = m_series.AsReadOnly();
            Moveable = false;

            m_timer = new Timer { Interval = 100 };
            m_timer.Tick += OnTimerTick;
            m_timer.Start();
        }

        /// <summary>
        /// The series in the graph, in the order they were added.
        /// </summary>
        public ReadOnlyCollection<GraphDataSeries> DataSeries { get; }

        /// <summary>
        /// Called on a drop with the data and the index of the pane under the drop point (0 if none).
        /// </summary>
        public Action<IDataObject, int> HandleDroppedObject { get; set; }

        /// <summary>
        /// True lets the user pan and zoom the time axis; false makes it follow the newest points.
        /// </summary>
        public bool Moveable
        {
            get { return m_moveable; }
            set
            {
                m_moveable = value;
                m_zed.IsEnableHPan = value;
                m_zed.IsEnableHZoom = value;
                m_zed.IsEnableWheelZoom = value;
                m_changed = true;
            }
        }

        private PaneList Panes => m_zed.MasterPane.PaneList;

        /// <summary>
        /// Adds a series drawn as a line in the top pane and returns its id.
        /// </summary>
        public int AddGraphSerie(string name)
        {
            lock (m_lock)
            {
                int id = m_nextId++;
                RollingPointPairList points = new RollingPointPairList(MAX_POINTS);
                LineItem curve = Panes[0].AddCurve(name, points, m_palette[id % m_palette.Length], SymbolType.None);
                m_series.Add(new GraphDataSeries(this, id, name, curve));
                m_changed = true;
                return id;
            }
        }

        /// <summary>
        /// Removes the series with this id; an unknown id is ignored.
        /// </summary>
        public void RemoveGraphSerie(int id)
        {
            lock (m_lock)
            {
                GraphDataSeries serie = m_series.Find(s => s.Id == id);
                if (serie != null)
                {
                    RemoveCurve(serie.Curve);
                    m_series.Remove(serie);
                    m_changed = true;
                }
            }
        }

        /// <summary>
        /// Removes every series.
        /// </summary>
        public void RemoveAllGraphSeries()
        {
            lock (m_lock)
            {
                foreach (GraphPane pane in Panes)
                {
                    pane.CurveList.Clear();
                }
                m_series.Clear();
                m_changed = true;
            }
        }

        /// <summary>
        /// Adds a point (time in seconds, value) to the series with this id; an unknown id is
        /// ignored. The point is drawn at the next repaint, which moves it into the curve.
        /// </summary>
        public void AddPoint(int id, double x, double y)
        {
            lock (m_lock)
            {
                GraphDataSeries serie = m_series.Find(s => s.Id == id);
                if (serie != null)
                {
                    serie.Pending.Add(new PointPair(x, y));
                    m_changed = true;
                }
            }
        }

        /// <summary>
        /// Returns the series with this name, or null.
        /// </summary>
        public GraphDataSeries GetDataSerie(string name)
        {
            lock (m_lock)
            {
                return m_series.Find(s => s.Name == name);
            }
        }

        /// <summary>
        /// Writes one GraphConfig element: pane count, each series' pane, time axis range.
        /// </summary>
        public void SaveConfigToXmlNode(XmlWriter writer)
        {
            GraphConfig config = new GraphConfig();
            lock (m_lock)
            {
                config.Panes = Panes.Count;
                foreach (GraphDataSeries serie in m_series)
                {
                    config.Series.Add(new KeyValuePair<string, int>(serie.Name, GetPaneIndex(serie)));
                }
                Scale scale = Panes[0].XAxis.Scale;
                config.AxisX = new GraphAxis { Min = scale.Min, Max = scale.Max };
            }
            config.WriteXml(writer);
        }

        /// <summary>
        /// Applies a configuration: pane count, panes of existing series by name, and the time
        /// axis range unless AxisX is null. A null config does nothing.
        /// </summary>
        public void LoadConfig(GraphConfig config)
        {
            if (config == null)
            {
                return;
            }
            lock (m_lock)
            {
                EnsurePanes(config.Panes);
                foreach (KeyValuePair<string, int> pair in config.Series)
                {
                    GraphDataSeries serie = GetDataSerie(pair.Key);
                    if (serie != null)
                    {
                        MoveSerie(serie, pair.Value);
                    }
                }
                if (config.AxisX != null && config.AxisX.Max > config.AxisX.Min)
                {
                    SetTimeRange(config.AxisX.Min, config.AxisX.Max);
                }
                m_changed = true;
            }
        }

        internal int GetPaneIndex(GraphDataSeries serie)
        {
            lock (m_lock)
            {
                return Math.Max(Panes.FindIndex(p => p.CurveList.Contains(serie.Curve)), 0);
            }
        }

        internal void MoveSerie(GraphDataSeries serie, int index)
        {
            lock (m_lock)
            {
                if (!m_series.Contains(serie))
                {
                    return;
                }
                index = Math.Max(0, Math.Min(index, MAX_PANES - 1));
                EnsurePanes(index + 1);
                RemoveCurve(serie.Curve);
                Panes[index].CurveList.Add(serie.Curve);
                m_changed = true;
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void RemoveCurve(CurveItem curve)
        {
            foreach (GraphPane pane in Panes)
            {
                pane.CurveList.Remove(curve);
            }
        }

        private GraphPane CreatePane()
        {
            GraphPane pane = new GraphPane();
            pane.Title.IsVisible = false;
            pane.XAxis.Title.Text = "Time [s]";
            pane.YAxis.Title.IsVisible = false;
            pane.IsBoundedRanges = true;
            pane.XAxis.Scale.Min = Panes.Count > 0 ? Panes[0].XAxis.Scale.Min : 0;
            pane.XAxis.Scale.Max = Panes.Count > 0 ? Panes[0].XAxis.Scale.Max : 10;
            return pane;
        }

        private void EnsurePanes(int count)
        {
            while (Panes.Count < Math.Min(count, MAX_PANES))
            {
                Panes.Add(CreatePane());
                m_layoutChanged = true;
                m_changed = true;
            }
        }

        private void RemovePane(int index)
        {
            lock (m_lock)
            {
                if (Panes.Count < 2 || index < 0 || index >= Panes.Count)
                {
                    return;
                }
                GraphPane pane = Panes[index];
                Panes.RemoveAt(index);
                Panes[Math.Max(index - 1, 0)].CurveList.AddRange(pane.CurveList);
                m_layoutChanged = true;
                m_changed = true;
            }
        }

        private int FindPaneIndex(Point point)
        {
            lock (m_lock)
            {
                GraphPane pane = m_zed.MasterPane.FindPane(point);
                return pane == null ? 0 : Math.Max(Panes.IndexOf(pane), 0);
            }
        }

        private void SetTimeRange(double min, double max)
        {
            foreach (GraphPane pane in Panes)
            {
                pane.XAxis.Scale.Min = min;
                pane.XAxis.Scale.Max = max;
            }
        }

        private void FollowNewest()
        {
            double newest = double.MinValue;
            foreach (GraphDataSeries serie in m_series)
            {
                IPointList points = serie.Curve.Points;
                if (points.Count > 0)
                {
                    newest = Math.Max(newest, points[points.Count - 1].X);
                }
            }
            if (newest > double.MinValue)
            {
                Scale scale = Panes[0].XAxis.Scale;
                SetTimeRange(newest - (scale.Max - scale.Min), newest);
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            lock (m_lock)
            {
                if (!m_changed)
                {
                    return;
                }
                m_changed = false;
                foreach (GraphDataSeries serie in m_series)
                {
                    foreach (PointPair point in serie.Pending)
                    {
                        serie.Curve.AddPoint(point);
                    }
                    serie.Pending.Clear();
                }
                if (m_layoutChanged)
                {
                    using (Graphics g = m_zed.CreateGraphics())
                    {
                        m_zed.MasterPane.SetLayout(g, PaneLayout.SingleColumn);
                    }
                    m_layoutChanged = false;
                }
                if (!m_moveable)
                {
                    FollowNewest();
                }
                m_zed.AxisChange();
            }
            m_zed.Invalidate();
        }

        private void OnContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menuStrip, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            int index = FindPaneIndex(mousePt);
            ToolStripMenuItem addItem = new ToolStripMenuItem("Add pane");
            addItem.Click += (s, e) => { lock (m_lock) { EnsurePanes(Panes.Count + 1); } };
            ToolStripMenuItem removeItem = new ToolStripMenuItem("Remove pane");
            removeItem.Enabled = Panes.Count > 1;
            removeItem.Click += (s, e) => RemovePane(index);
            menuStrip.Items.Add(new ToolStripSeparator());
            menuStrip.Items.Add(addItem);
            menuStrip.Items.Add(removeItem);
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            int index = FindPaneIndex(m_zed.PointToClient(new Point(e.X, e.Y)));
            HandleDroppedObject?.Invoke(e.Data, index);
        }

        // Paints under the graph's lock, so series changed from another thread never change while drawn.
        private class LockedZedGraphControl : ZedGraphControl
        {
            private readonly object m_lock;

            public LockedZedGraphControl(object lockObject)
            {
                m_lock = lockObject;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                lock (m_lock)
                {
                    base.OnPaint(e);
                }
            }
        }
    }
}
