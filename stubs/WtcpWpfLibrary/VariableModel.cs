// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Utility;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// One watch window: its name and its variables, read together from the target.
    /// </summary>
    public class VariableModel : ObservableObject
    {
        private string m_name;
        private bool m_bCanAddRemove = true;

        public VariableModel(string name, CommHelper comm_helper, IGraphControl graph_control)
        {
            m_name = name;
            CommHelper = comm_helper;
            GraphControl = graph_control;
            Variables.CollectionChanged += OnVariablesChanged;
        }

        public string Name
        {
            get => m_name;
            set => SetProperty(ref m_name, value);
        }

        public CommHelper CommHelper { get; }

        public IGraphControl GraphControl { get; }

        public ObservableCollection<VariableViewWrapper> Variables { get; } = new ObservableCollection<VariableViewWrapper>();

        /// <summary>
        /// False while logging runs, so the logged columns stay fixed.
        /// </summary>
        public bool CanAddRemove
        {
            get => m_bCanAddRemove;
            set => SetProperty(ref m_bCanAddRemove, value);
        }

        /// <summary>
        /// Adds a row for the variable at index (-1: at the end) and returns it.
        /// </summary>
        public VariableViewWrapper AddVariable(VariableInfo info, int index)
        {
            var variable = new VariableViewWrapper(info, GraphControl);
            if (index < 0 || index > Variables.Count)
                index = Variables.Count;
            Variables.Insert(index, variable);
            return variable;
        }

        /// <summary>
        /// Reads all variables in one request; null when not connected or nothing is watched.
        /// Times are in seconds since time_offset. A failed read keeps the last values.
        /// </summary>
        public Task UpdateValues(double time_offset)
        {
            List<VariableViewWrapper> variables;
            try
            {
                variables = Variables.ToList();
            }
            catch (ArgumentException)
            {
                // The window changed the list during the copy; it is read again next round.
                return null;
            }
            if (CommHelper == null || !CommHelper.IsConnected || variables.Count == 0)
                return null;
            return UpdateValues(variables, time_offset);
        }

        private async Task UpdateValues(List<VariableViewWrapper> variables, double time_offset)
        {
            double[] values = await CommonHelper.ReadValuesAsync(CommHelper.Comm, variables.Select(v => v.Name)).ConfigureAwait(false);
            if (values == null || values.Length != variables.Count)
                return;
            double time = Environment.TickCount * 0.001 - time_offset;
            for (int i = 0; i < values.Length; i++)
                variables[i].Update(values[i], time);
        }

        /// <summary>
        /// Builds a model from a Watch element, keeping the variables that the target still has.
        /// The graph flags are restored only with load_graph_settings.
        /// </summary>
        public static async Task<VariableModel> FromXml(XmlNode node, CommHelper comm_helper, IGraphControl graph_control, bool load_graph_settings)
        {
            var model = new VariableModel(node.Attributes?["Name"]?.Value, comm_helper, graph_control);
            List<VariableInfo> infos = await CommonHelper.GetVariableListAsync(comm_helper?.Comm) ?? new List<VariableInfo>();
            foreach (XmlElement element in node.SelectNodes("Variable"))
            {
                VariableInfo info = infos.FirstOrDefault(i => VariableViewWrapper.GetName(i) == element.GetAttribute("Name"));
                if (info == null)
                    continue;
                VariableViewWrapper variable = model.AddVariable(info, -1);
                if (Enum.TryParse(element.GetAttribute("ViewMode"), out VariableContainer.ViewModes mode))
                    variable.ViewMode = mode;
                if (element.HasAttribute("FloatFormat"))
                    variable.FloatFormat = element.GetAttribute("FloatFormat");
                if (element.HasAttribute("Color"))
                    variable.Color = ColorTranslator.FromHtml(element.GetAttribute("Color"));
                if (load_graph_settings)
                    variable.Graph = element.GetAttribute("Graph") == "true";
            }
            return model;
        }

        /// <summary>
        /// Writes the Watch element that FromXml reads.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Watch");
            writer.WriteAttributeString("Name", Name);
            foreach (VariableViewWrapper variable in Variables)
            {
                writer.WriteStartElement("Variable");
                writer.WriteAttributeString("Name", variable.Name);
                writer.WriteAttributeString("ViewMode", variable.ViewMode.ToString());
                writer.WriteAttributeString("FloatFormat", variable.FloatFormat);
                writer.WriteAttributeString("Color", ColorTranslator.ToHtml(variable.Color));
                writer.WriteAttributeString("Graph", variable.Graph ? "true" : "false");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void OnVariablesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A removed row takes its graph series with it.
            if (e.OldItems == null)
                return;
            foreach (VariableViewWrapper variable in e.OldItems)
            {
                if (!Variables.Contains(variable))
                    variable.Graph = false;
            }
        }
    }
}
