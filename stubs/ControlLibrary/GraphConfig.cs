// A small working replacement of the maker's graph control, written from WatchView's calls.
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace ControlLibrary
{
    /// <summary>
    /// A saved graph layout: pane count, the pane of each series by name, time axis range.
    /// </summary>
    public class GraphConfig
    {
        /// <summary>
        /// The number of panes.
        /// </summary>
        public int Panes { get; set; } = 1;

        /// <summary>
        /// Series name and pane index pairs.
        /// </summary>
        public List<KeyValuePair<string, int>> Series { get; } = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// The time axis range, or null to leave the graph's range unchanged.
        /// </summary>
        public GraphAxis AxisX { get; set; }

        /// <summary>
        /// Reads a GraphConfig element as written by Graph.SaveConfigToXmlNode; null gives null.
        /// </summary>
        public static GraphConfig FromXml(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            GraphConfig config = new GraphConfig();
            config.Panes = (int)ReadNumber(node, "Panes", 1);
            foreach (XmlNode serie in node.SelectNodes("Serie"))
            {
                string name = serie.Attributes?["Name"]?.Value;
                if (name != null)
                {
                    config.Series.Add(new KeyValuePair<string, int>(name, (int)ReadNumber(serie, "GraphIndex", 0)));
                }
            }
            XmlNode axis = node.SelectSingleNode("AxisX");
            if (axis != null)
            {
                config.AxisX = new GraphAxis { Min = ReadNumber(axis, "Min", 0), Max = ReadNumber(axis, "Max", 10) };
            }
            return config;
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("GraphConfig");
            writer.WriteAttributeString("Panes", XmlConvert.ToString(Panes));
            foreach (KeyValuePair<string, int> pair in Series)
            {
                writer.WriteStartElement("Serie");
                writer.WriteAttributeString("Name", pair.Key);
                writer.WriteAttributeString("GraphIndex", XmlConvert.ToString(pair.Value));
                writer.WriteEndElement();
            }
            if (AxisX != null)
            {
                writer.WriteStartElement("AxisX");
                writer.WriteAttributeString("Min", XmlConvert.ToString(AxisX.Min));
                writer.WriteAttributeString("Max", XmlConvert.ToString(AxisX.Max));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static double ReadNumber(XmlNode node, string name, double fallback)
        {
            string text = node.Attributes?[name]?.Value;
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }

    /// <summary>
    /// An axis range.
    /// </summary>
    public class GraphAxis
    {
        /// <summary>
        /// The lowest value shown.
        /// </summary>
        public double Min { get; set; }

        /// <summary>
        /// The highest value shown.
        /// </summary>
        public double Max { get; set; }
    }
}
