/*
 * Saves two watch windows and a graph to a project file, then loads the file with and without
 * graph settings. It also checks that both a broken file and a missing file load as a pair of
 * nulls. A local test target supplies the variable list that both the save and the loads resolve
 * against.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ControlLibrary;
using WatchViewApp;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;
using WtcpWpfLibrary;
using Xunit;

namespace WatchView.Tests
{
    public class ProjectFileTests
    {
        [Fact]
        public async Task SavedWatchesAndGraphComeBackWithOrWithoutGraphSettings()
        {
            using (var target = new TestTarget())
            {
                CommHelper comm_helper = await target.ConnectAsync();
                List<VariableInfo> infos = await CommonHelper.GetVariableListAsync(comm_helper.Comm);
                // A control would install a Windows Forms context, whose posts need a message loop.
                System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
                var graph = new Graph();
                var watch = new VariableModel("Motor", comm_helper, new GraphWrapper(graph));
                // Speed is graphed and Inputs is shown in binary, so both settings have to survive
                // the round trip.
                watch.AddVariable(infos.First(i => i.Name == "Speed"), -1).Graph = true;
                watch.AddVariable(infos.First(i => i.Name == "Inputs"), -1).ViewMode = VariableContainer.ViewModes.BINARY;
                // The series is keyed by the variable's full name, and moving it to graph 1 gives
                // the loaded config a value to check.
                graph.GetDataSerie("Motor.Speed").GraphIndex = 1;
                string filename = Path.GetTempFileName();
                // The second window is empty and has no graph, to check that such a window is
                // still saved and loaded in order.
                WatchViewProjectFile.SaveProjectFile(new ObservableCollection<VariableModel> { watch, new VariableModel("Empty", comm_helper, null) }, graph, filename);

                var loaded_graph = new Graph();
                // With true the graph settings are loaded, and config comes back separately, to be
                // applied to loaded_graph by hand below.
                var (models, config) = await WatchViewProjectFile.LoadProjectFile(filename, comm_helper, new GraphWrapper(loaded_graph), true);
                Assert.Equal(new[] { "Motor", "Empty" }, models.Select(m => m.Name));
                Assert.Equal(new[] { "Motor.Speed", "IO.Inputs" }, models[0].Variables.Select(v => v.Name));
                Assert.Equal(new[] { true, false }, models[0].Variables.Select(v => v.Graph));
                Assert.Equal(VariableContainer.ViewModes.BINARY, models[0].Variables[1].ViewMode);
                Assert.Null(config.AxisX);
                loaded_graph.LoadConfig(config);
                Assert.Equal(1, loaded_graph.GetDataSerie("Motor.Speed").GraphIndex);

                var plain_graph = new Graph();
                (models, _) = await WatchViewProjectFile.LoadProjectFile(filename, comm_helper, new GraphWrapper(plain_graph), false);
                Assert.False(models[0].Variables[0].Graph);
                Assert.Empty(plain_graph.DataSeries);

                // Unclosed XML must give a pair of nulls rather than throw, and so must a file
                // that no longer exists.
                File.WriteAllText(filename, "<root><WatchViews>");
                Assert.Equal((null, null), await WatchViewProjectFile.LoadProjectFile(filename, comm_helper, null));
                File.Delete(filename);
                Assert.Equal((null, null), await WatchViewProjectFile.LoadProjectFile(filename, comm_helper, null));
            }
        }
    }
}
