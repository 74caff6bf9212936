/*
 * Serves "local::logging": path prints the current log file name and help lists both commands. The
 * base ParseCommand dispatches through the Commands dictionary.
 */
using CommonFramework.Logger;
using System.Collections.Generic;
using WtcpWpfLibrary;

namespace ConsoleTool
{
    public class Console_Logging : Console_CommandGroupBase
    {
        public Console_Logging(ConsoleContent console, CommHelper comm_helper) : base(comm_helper)
        {
            // The base ParseCommand does nothing while m_console is null, so it must be set here.
            m_console = console;

            // Build the command dictionary
            Commands = new Dictionary<string, System.Action<List<string>>>()
            {
                { "path", (List<string> tokens) => { HandlePathCommand(tokens); } },
                { "help", (List<string> tokens) => { PrintHelp(); } }
            };
        }

        protected void HandlePathCommand(List<string> tokens)
        {
            // Reads the file name from the shared logger instance.
            m_console.ConsoleOutput.Add(LogManager.Instance.FileName);
        }

        protected override void PrintHelp()
        {
            m_console.ConsoleOutput.Add("Available Commands:\r\npath\r\nhelp");
        }
    }
}
