/*
 * Reads and writes a project as XML: a root element holding a WatchViews element with one Watch
 * child per variable, followed by graph settings. Loading rebuilds each Watch node through
 * VariableModel.FromXml, awaiting them one by one in document order, and parses the GraphConfig
 * node through GraphConfig.FromXml. Saving hands one shared writer to each VariableModel and then
 * to the graph control, so that each writes its own elements. A blank name, an unreadable file or
 * a missing WatchViews element gives (null, null).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ControlLibrary;
using Microsoft.Win32;
using WtcpCommunicationLib;
using WtcpWpfLibrary;

namespace WatchViewApp
{
   public class WatchViewProjectFile
   {
      /// <summary>
      /// Watch nodes whose FromXml yields null are skipped, so the list can be shorter than the
      /// node count; any config returned has AxisX cleared.
      /// </summary>
      public static async System.Threading.Tasks.Task<(List<VariableModel>, GraphConfig)> LoadProjectFile(string filename, CommHelper comm_helper, IGraphControl graph_control, bool load_graph_settings = false)
      {
         if (string.IsNullOrWhiteSpace(filename))
            return (null, null);

         XmlDocument doc = new XmlDocument();
         try
         {
            doc.Load(filename);
         }
         catch (Exception)
         {
            return (null, null);
         }

         XmlNode root = doc.DocumentElement;

         // Relative path, so WatchViews must be a direct child of the document element; the root's
         // own name is not checked.
         var watch_views = root.SelectSingleNode("WatchViews");
         if (watch_views == null)
            return (null, null);

         var watch_window_nodes = watch_views.SelectNodes("Watch");
         if (watch_window_nodes == null)
            return (null, null);

         List<VariableModel> models = new List<VariableModel>();

         foreach (XmlNode watch_window_node in watch_window_nodes)
         {
            var model = await VariableModel.FromXml(watch_window_node, comm_helper, graph_control, load_graph_settings);
            if (model != null)
               models.Add(model);
         }

         // Null when the element is absent; FromXml receives it either way.
         var graph_config = root.SelectSingleNode("GraphConfig");
         var return_config = GraphConfig.FromXml(graph_config);
         if (return_config != null)
           return_config.AxisX = null;

         return (models, return_config);
      }

      /// <summary>
      /// A blank filename writes nothing, and a null graph_control leaves out the graph section.
      /// </summary>
      public static void SaveProjectFile(ObservableCollection<VariableModel> watch_windows, Graph graph_control, string filename)
      {
         if (string.IsNullOrWhiteSpace(filename))
            return;

         using (var xmlwriter_options = new XmlTextWriter(filename, Encoding.ASCII))
         {
            xmlwriter_options.Formatting = Formatting.Indented;

            //Begin Project document
            xmlwriter_options.WriteStartDocument();
            xmlwriter_options.WriteStartElement("root");

            //Begin Watch windows
            xmlwriter_options.WriteStartElement("WatchViews");
            // Written in collection order, which is the order LoadProjectFile rebuilds the list
            // in.
            foreach (var watch_window in watch_windows)
               watch_window.ToXml(xmlwriter_options);
            xmlwriter_options.WriteEndElement();

            graph_control?.SaveConfigToXmlNode(xmlwriter_options);

            // Closes root; disposing the writer at the end of the using block flushes and closes
            // the file.
            xmlwriter_options.WriteEndElement();
         }
      }
   }
}
