/*
 * Logs the values of one watch window into tab-separated text files and checks the file layout by
 * line counts. A block with one row takes three lines, and each further row adds one. Add after
 * Close appends a new block to the same file, while Start overwrites its file. CloseAndFinalize
 * before any row leaves no file and turns logging off.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WatchViewApp;
using WtcpCommunicationLib.Helpers;
using WtcpWpfLibrary;
using Xunit;

namespace WatchView.Tests
{
    public class VariableLoggingTests
    {
        [Fact]
        public async Task LogsReadValuesAppendsAfterCloseAndOverwritesOnStart()
        {
            using (var target = new TestTarget())
            {
                CommHelper comm_helper = await target.ConnectAsync();
                var infos = await CommonHelper.GetVariableListAsync(comm_helper.Comm);
                var model = new VariableModel("Watch1", comm_helper, null);
                model.AddVariable(infos.First(i => i.Name == "Counter"), -1);
                model.AddVariable(infos.First(i => i.Name == "Inputs"), -1).ViewMode = VariableContainer.ViewModes.HEXADECIMAL_PADDED;
                var watches = new ObservableCollection<VariableModel> { model };
                string filename = Path.GetTempFileName();
                var logging = new VariableLogging();

                logging.Start(filename);
                for (int i = 0; i < 2; i++)
                {
                    // Reads fresh values from the target before each logged row.
                    await model.UpdateValues(0);
                    logging.Add(watches);
                }
                logging.Close();
                logging.Add(watches);
                string other_filename = Path.GetTempFileName();
                logging.Start(other_filename);
                logging.Add(watches);
                logging.Close();

                string[] lines = File.ReadAllLines(filename);
                // Seven lines are a block with two rows (4 lines) plus the block with one row
                // appended after Close (3 lines).
                Assert.Equal(7, lines.Length);
                Assert.Equal(3, File.ReadAllLines(other_filename).Length);
                // The second line of each block is the header, which names each column and ends
                // with a tab.
                Assert.Equal("Time[s]\tCounter\tIO.Inputs\t", lines[1]);
                Assert.Equal(lines[1], lines[5]);
                string[] row = lines[2].Split('\t');
                // Each value follows its variable's view mode: Counter is written in decimal, and
                // Inputs in padded hex with four digits.
                Assert.InRange(int.Parse(row[1]), -100, 99);
                Assert.Matches("^0x[0-9A-F]{4}$", row[2]);

                logging.Start(filename);
                logging.Add(watches);
                logging.CloseAndFinalize();
                // Start on the same file overwrote it, so only the new block with one row remains.
                Assert.Equal(3, File.ReadAllLines(filename).Length);
                File.Delete(filename);
                File.Delete(other_filename);
            }
        }

        [Fact]
        public void CloseAndFinalizeBeforeAnyRowTurnsLoggingOff()
        {
            string filename = Path.GetTempFileName();
            // The file is deleted first, so the final check shows that nothing created it again.
            File.Delete(filename);
            var logging = new VariableLogging();

            logging.Start(filename);
            logging.CloseAndFinalize();
            // Add after CloseAndFinalize writes nothing, because logging is off.
            logging.Add(new ObservableCollection<VariableModel>());

            Assert.False(logging.Enabled);
            Assert.False(File.Exists(filename));
        }
    }
}
