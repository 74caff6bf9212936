/*
 * Drives the console command classes and the console text model, mostly against a local test
 * target, and asserts on the last output line. Each test builds a fresh ConsoleContent, hands
 * tokens to ParseCommand and then reads ConsoleOutput. The event test instead polls the target's
 * global event flags into an EventStatus after raising and resetting faults and alarms through the
 * command line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonFramework.Logger;
using ConsoleTool;
using Microsoft.Win32;
using WatchViewApp;
using WtcpCommunicationLib.Helpers;
using WtcpWpfLibrary;
using Xunit;

namespace WatchView.Tests
{
    public class ConsoleTests
    {
        /// <summary>
        /// Splits on single spaces only, so a doubled space would give an empty token.
        /// </summary>
        private static List<string> Tokens(string line)
        {
            return line.Split(' ').ToList();
        }

        [Fact]
        public async Task SystemStatusPrintsTheTargetsTreeAndFailsWhenItIsGone()
        {
            using (var target = new TestTarget())
            {
                var console = new ConsoleContent();
                var system = new Console_System(console, await target.ConnectAsync());

                system.ParseCommand(Tokens("status"));
                // The expected count of one matches the single connection this test opened.
                Assert.Contains("\n  Connected clients: 1", console.ConsoleOutput.Last());
                Assert.StartsWith("System", console.ConsoleOutput.Last());

                // With the server stopped, the same command must print the failure line instead of
                // the status tree.
                target.Server.Stop();
                system.ParseCommand(Tokens("status"));
                Assert.Equal("Failed to update status information from the target.", console.ConsoleOutput.Last());
            }
        }

        [Fact]
        public async Task LoggingPathPrintsTheLogFileThatHoldsTheConnection()
        {
            using (var target = new TestTarget())
            {
                var console = new ConsoleContent();
                new Console_Logging(console, await target.ConnectAsync()).ParseCommand(Tokens("path"));

                // The path command prints the current log file name, and that file's text shows
                // the connect was logged there.
                Assert.Equal(LogManager.Instance.FileName, console.ConsoleOutput.Last());
                Assert.Contains("Connected to 127.0.0.1:" + target.Server.Port, File.ReadAllText(LogManager.Instance.FileName));
            }
        }

        [Fact]
        public async Task EventStatusFollowsFaultsAndAlarmsRaisedAndReset()
        {
            using (var target = new TestTarget())
            {
                CommHelper comm_helper = await target.ConnectAsync();
                var status = new EventStatus();
                // Value throws if the flag read returned null, which would fail the test at that
                // poll.
                async Task Poll() => status.Update((await EventsHelper.GetGlobalEventFlagsAsync(comm_helper.Comm)).Value);

                // The target's command line raises a fault named x, and the reply must end with
                // the completion marker.
                Assert.EndsWith("CONSOLE_CMD_COMPLETED", await CommonHelper.CommandLineAsync(comm_helper.Comm, "fault x"));
                await Poll();
                Assert.True(status.HasActiveFault);
                Assert.False(status.HasActiveAlarm);

                await CommonHelper.CommandLineAsync(comm_helper.Comm, "alarm y");
                // The alarm is raised before faults are reset, so the next poll shows that the
                // fault reset leaves alarms alone.
                await EventsHelper.ResetFaultsAsync(comm_helper.Comm);
                await Poll();
                Assert.False(status.HasActiveFault);
                Assert.True(status.HasActiveAlarm);

                await EventsHelper.ResetAlarmsAsync(comm_helper.Comm);
                await Poll();
                Assert.False(status.HasActiveAlarm);
                // No limit was raised at any point, so this flag must stay off throughout.
                Assert.False(status.HasActiveLimit);
            }
        }

        [Fact]
        public void ConsoleContentRunsCommandsAndWalksTheHistory()
        {
            var console = new ConsoleContent();
            var commands = new List<string>();
            console.CommandEntered += (s, e) => commands.Add(e.Command);

            foreach (string command in new[] { "first", "second" })
            {
                console.ConsoleInput = console.Prompt + command;
                console.RunCommand();
            }
            // A run with only the prompt in the input is not passed to CommandEntered, as the next
            // check shows, but it leaves a bare prompt line in the output, which the check after
            // it skips.
            console.RunCommand();

            Assert.Equal(new[] { "first", "second" }, commands);
            Assert.Equal(">second", console.ConsoleOutput.Last(s => s != ">"));
            Assert.Equal(">", console.ConsoleInput);

            console.HistoryUp();
            Assert.Equal(">second", console.ConsoleInput);
            // Extra HistoryUp and HistoryDown calls past either end check that the history stops
            // at the oldest entry and returns to the bare prompt after the newest.
            console.HistoryUp();
            console.HistoryUp();
            Assert.Equal(">first", console.ConsoleInput);
            console.HistoryDown();
            Assert.Equal(">second", console.ConsoleInput);
            console.HistoryDown();
            console.HistoryDown();
            Assert.Equal(">", console.ConsoleInput);
        }

        [Fact]
        public void RegistryWatchPathsSetShowAndResetTwice()
        {
            // Makes sure the Software key exists under the current user before the commands below
            // write under it.
            Registry.CurrentUser.CreateSubKey("Software").Close();
            var console = new ConsoleContent();
            // The registry commands get a CommHelper that has no connection.
            var registry = new Console_Registry(console, new CommHelper());

            foreach (var (command, kind) in new[] { ("pp", "project"), ("tp", "template") })
            {
                registry.ParseCommand(Tokens("watch " + command + " set /tmp/watch"));
                registry.ParseCommand(Tokens("watch " + command));
                Assert.Equal("Default WatchView " + kind + " path: /tmp/watch", console.ConsoleOutput.Last());

                registry.ParseCommand(Tokens("watch " + command + " reset"));
                // Reset runs twice to check that resetting a path that is already reset is
                // accepted.
                registry.ParseCommand(Tokens("watch " + command + " reset"));
                registry.ParseCommand(Tokens("watch " + command));
                Assert.Equal("No default " + kind + " directory set", console.ConsoleOutput.Last());
            }
        }
    }
}
