using System;
using System.Collections.Generic;
using WtcpWpfLibrary;

namespace ConsoleTool
{
    /// <summary>
    /// Shared dispatch for a local command group; a subclass sets m_console and Commands in its
    /// constructor.
    /// </summary>
    public class Console_CommandGroupBase
    {
        public CommHelper CommHelper { get; private set; }
        protected ConsoleContent m_console;
        protected Dictionary<string, Action<List<string>>> m_commands;

        public Console_CommandGroupBase(CommHelper comm_helper)
        {
            CommHelper = comm_helper;
        }

        protected Dictionary<string, Action<List<string>>> Commands
        {
            get { return m_commands; }
            set { m_commands = value; }
        }

        /// <summary>
        /// Parse the entire command line and execute the appropriate command, function or method
        /// </summary>
        /// <param name="tokens">All arguments and commands for the command line.  Example: registry connections clear // where connections is the command group and clear is the command.</param>
        public virtual void ParseCommand(List<string> tokens)
        {
            // no console we can't console
            if (m_console == null) return;

            // A group name with no subcommand prints the group's help.
            if (tokens.Count == 0)
            {
                PrintHelp();
                return;
            }

            string command = tokens[0];

            // Removes the handled token so each handler sees only its own arguments; this changes
            // the caller's list.
            tokens.RemoveAt(0);

            // Lookup is exact, and it works because HandleLocalCommands has already lower-cased
            // the input.
            if (m_commands.ContainsKey(command)) m_commands[command](tokens);
            else PrintHelp();
        }

        /// <summary>
        /// Prints all available commands to the console
        /// </summary>
        protected virtual void PrintHelp() { }
    }
}
