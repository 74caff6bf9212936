/*
 * Provides the console's "status" and "help" commands. The constructor maps each command word to a
 * handler. "status" fetches the system status tree from the target into a fresh monitor, blocking
 * until that finishes, and then writes either the monitor's text or a failure line to the console
 * output.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConsoleContentAlias = System.Collections.ObjectModel.ObservableCollection<string>;
using WtcpWpfLibrary;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;

// ReSharper disable once CheckNamespace
namespace ConsoleTool
{
    public class Console_System : Console_CommandGroupBase
    {
        public Console_System(ConsoleContent console, CommHelper comm_helper) : base(comm_helper)
        {
            m_console = console;
            // Both handlers ignore their token list, so arguments typed after "status" or "help"
            // have no effect.
            Commands = new Dictionary<string, Action<List<string>>>()
            {
                { "status", (tokens) => { StatusCommand(tokens); } },
                { "help", (tokens) => { PrintHelp(); } },
            };
        }
        protected void StatusCommand(List<string> tokens)
        {
            WtcpSystemStatusMonitor monitor = new WtcpSystemStatusMonitor();
            bool result = false;
            // The async fetch runs on a thread-pool thread and Wait blocks the caller until it
            // ends, so the caller's context is not needed to resume the fetch while the caller is
            // blocked.
            Task.Run(async () =>
            {
                result = await CommonHelper.GetStatusTreeAsync(CommHelper.Comm, monitor);
            }).Wait();
            // The result stays false unless the awaited call completes and returns true.
            if (result)
            {
                m_console.ConsoleOutput.Add(monitor.ToString());
            }
            else
            {
                m_console.ConsoleOutput.Add("Failed to update status information from the target.");
            }
        }
        protected override void PrintHelp()
        {
            m_console.ConsoleOutput.Add("Status: Show output from the System Status Monitor\r\n");
        }
    }
}
