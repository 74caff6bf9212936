/*
 * Serves "local::registry" and reads or changes registry-stored settings through the connection
 * dialog, WatchView and datalogger helpers. The base ParseCommand picks a handler from Commands by
 * the first token. The connections and watch handlers parse their own options here, while
 * datalogger arguments go on to Console_Registry_Datalogger. Watch removes its subcommand token
 * before calling the next level, so each handler below reads its own arguments from tokens[0].
 * Results and errors are added as lines to the shared ConsoleContent output.
 */
using Datalogger;
using System;
using System.Collections.Generic;
using System.Linq;
using WatchView.Controls;
using WatchViewApp;
using WtcpCommunicationLib;
using WtcpWpfLibrary;

namespace ConsoleTool
{
    public class Console_Registry : Console_CommandGroupBase
    {
        private Console_Registry_Datalogger m_datalogger_commands;
        /// <summary>
        /// Maps each integer view mode to its short console name. The map is read forward to print
        /// the current default and searched by value to parse user input.
        /// </summary>
        private Dictionary<VariableContainer.ViewModes, string> m_intViewModes = new Dictionary<VariableContainer.ViewModes, string>();

        public Console_Registry(ConsoleContent console, CommHelper comm_helper) : base(comm_helper)
        {
            // The base ParseCommand does nothing while m_console is null.
            m_console = console;

            m_intViewModes[VariableContainer.ViewModes.BINARY] = "bin";
            m_intViewModes[VariableContainer.ViewModes.DECIMAL] = "dec";
            m_intViewModes[VariableContainer.ViewModes.HEXADECIMAL] = "hex";
            m_intViewModes[VariableContainer.ViewModes.OCTAL] = "oct";

            // Build the command dictionary
            Commands = new Dictionary<string, System.Action<List<string>>>()
            {
                { "connections", (List<string> tokens) => { HandleConnectionsCommand(tokens); } },
                { "con", (List<string> tokens) => { HandleConnectionsCommand(tokens); } },
                { "watch", (List<string> tokens) => { HandleWatchCommand(tokens); } },
                { "datalogger", (List<string> tokens) => { m_datalogger_commands.ParseCommand(tokens); } },
                { "dl", (List<string> tokens) => { m_datalogger_commands.ParseCommand(tokens); } },
                { "help", (List<string> tokens) => { PrintHelp(); } }
            };

            // Built after the dictionary. The lambdas read this field when they run, not when they
            // are created, so they see this instance.
            m_datalogger_commands = new Console_Registry_Datalogger(console);
        }

        protected override void PrintHelp()
        {
            m_console.ConsoleOutput.Add("Available Commands:" +
                "\r\n*connections(con)" +
                "\r\n*watch" +
                "\r\n*datalogger(dl)" +
                "\r\n*help" +
                "\r\nTo call one of the commands (example help) use:" +
                "\r\nlocal::registry help");
        }

        private void HandleConnectionsCommand(List<string> tokens)
        {
            // With no options, lists the saved connections.
            if (tokens == null || tokens.Count == 0)
            {
                //List all recent connections
                List<string> connections = ConnectionDialog.GetConnectionsFromRegistry(StringTable.REGISTRY_KEY);

                if (connections != null && connections.Count > 0)
                {
                    foreach (string s in connections)
                    {
                        // Null entries print as blank lines.
                        m_console.ConsoleOutput.Add((s == null) ? "" : s);
                    }
                }
                else
                {
                    m_console.ConsoleOutput.Add("No recent connections found");
                }

                return;
            }

            // Options compare in lowercase because the whole local line was lowercased before
            // tokenizing.
            switch (tokens[0])
            {
                case "clear":
                    ConnectionDialog.ClearRecentConnections(StringTable.REGISTRY_KEY);
                    m_console.ConsoleOutput.Add("Recent connections removed from registry");
                    break;
                case "add":
                    // Tokens after the address are ignored, and an address in quotes stays one
                    // token.
                    if (tokens.Count >= 2)
                    {
                        ConnectionDialog.SaveToRegistry(tokens[1], StringTable.REGISTRY_KEY);
                        m_console.ConsoleOutput.Add("Added " + tokens[1] + " to the recent connections list");
                    }
                    else
                    {
                        m_console.ConsoleOutput.Add("Syntax Error");
                    }
                    break;
                case "last":
                    string last_conn = ConnectionDialog.GetLastConnectionFromRegistry(StringTable.REGISTRY_KEY);

                    // A missing or blank value prints a notice; either line gets an extra line
                    // break.
                    if (string.IsNullOrWhiteSpace(last_conn)) m_console.ConsoleOutput.Add("Last connection not set\r\n");
                    else m_console.ConsoleOutput.Add(last_conn + "\r\n");

                    break;
                case "help":
                    PrintConnectionsHelp();
                    break;
                // An unknown option prints an error and then the options list.
                default:
                    m_console.ConsoleOutput.Add("Syntax Error");
                    PrintConnectionsHelp();
                    break;
            }
        }

        private void HandleWatchCommand(List<string> tokens)
        {
            if (tokens == null || tokens.Count == 0)
            {
                PrintWatchHelp();

                return;
            }

            // For the three subcommands the name is removed first, so the path and view-mode
            // handlers find their own arguments at tokens[0]. Unknown names are ignored without
            // output.
            switch (tokens[0])
            {
                case "projectpath":
                case "pp":
                    tokens.RemoveAt(0);
                    HandleWatchProjectPathCommand(tokens);
                    break;
                case "templatepath":
                case "tp":
                    tokens.RemoveAt(0);
                    // Uses the same handler as the project path, with the flag switching every
                    // registry call and message to the template path.
                    HandleWatchProjectPathCommand(tokens, true);
                    break;
                case "integerviewmode":
                case "ivm":
                    tokens.RemoveAt(0);
                    HandleWatchIntegerViewModeCommand(tokens);
                    break;
                case "help":
                    PrintWatchHelp();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: local::registry watch pp set "c:\my projects" arrives here as [set, c:\my
        /// projects].
        /// </summary>
        private void HandleWatchProjectPathCommand(List<string> tokens, bool isTemplatePath = false)
        {
            // With no options, shows the stored path or a notice when it is blank.
            if (tokens == null || tokens.Count == 0)
            {
                string path = "";
                if(isTemplatePath)
                {
                    path = WatchViewRegistry.GetTemplatePathFromRegistry();
                }
                else
                {
                    path = WatchViewRegistry.GetProjectPathFromRegistry();
                }
                
                if (string.IsNullOrWhiteSpace(path))
                {
                    m_console.ConsoleOutput.Add("No default " + (isTemplatePath ? "template" : "project") + " directory set");
                }
                else
                {
                    m_console.ConsoleOutput.Add("Default WatchView " + (isTemplatePath ? "template" : "project") + " path: " + path);
                }

                return;
            }

            switch (tokens[0])
            {
                case "set":
                    // Needs exactly two tokens, so a path with spaces must be quoted, otherwise it
                    // splits into several tokens and is refused.
                    if (tokens.Count == 2)
                    {
                        if (isTemplatePath)
                        {
                            WatchViewRegistry.SaveTemplatePathToRegistry(tokens[1]);
                        }
                        else
                        {
                            WatchViewRegistry.SaveProjectPathToRegistry(tokens[1]);
                        }

                        m_console.ConsoleOutput.Add("WatchView default " + (isTemplatePath ? "template" : "project")+ " folder set to: " + tokens[1]);
                    }
                    else
                    {
                        m_console.ConsoleOutput.Add("Syntax error, no folder specified");
                    }
                    break;
                case "reset":
                    // Removes the stored template or project path, depending on the flag.
                    if (isTemplatePath)
                    {
                        WatchViewRegistry.RemoveTemplatePath();
                    }
                    else
                    {
                        WatchViewRegistry.RemoveDefaultProjectPath();
                    }                    
                    m_console.ConsoleOutput.Add("WatchView default " + (isTemplatePath ? "template" : "project") + " folder reset");

                    break;
                case "help":
                // Any unknown option gets the same help text as help.
                default:
                    m_console.ConsoleOutput.Add("Available commands:\r\n" +
                        "Set <path>: Set default " + (isTemplatePath ? "templates" : "projects") + " folder\r\n" +
                        "Reset: Clear the default " + (isTemplatePath ? "template" : "project") + " path setting.\r\n" +
                        "Help: List available commands.");
                    break;
            }
        }


        private void HandleWatchIntegerViewModeCommand(List<string> tokens)
        {
            // With no options, reports the current default.
            if (tokens == null || tokens.Count == 0)
            {
                VariableContainer.ViewModes ivm = WatchViewControl.GetDefaultIntegerViewMode();
                string ivm_str = string.Empty;
                // A mode with no entry in the map is reported as not set.
                if (m_intViewModes.TryGetValue(ivm, out ivm_str))
                {
                    m_console.ConsoleOutput.Add("Default Integer View Mode is set to: " + ivm_str);
                }
                else
                {
                    m_console.ConsoleOutput.Add("Default integer View Mode is not set");
                }

                return;
            }

            if (tokens[0] == "help")
            {
                m_console.ConsoleOutput.Add("bin: Binary\r\ndec: Decimal\r\nhex: Hexadecimal\r\noct: Octal");
                return;
            }

            // Looks up the mode by short name: "hex" gives HEXADECIMAL. With no match,
            // FirstOrDefault returns the default pair whose Value is null, which the check below
            // catches.
            KeyValuePair<VariableContainer.ViewModes, string> viewmode_pair = m_intViewModes.FirstOrDefault(value => value.Value == tokens[0]);

            if (string.IsNullOrEmpty(viewmode_pair.Value))
            {
                m_console.ConsoleOutput.Add("Syntax error: Invalid view mode. Only bin, dec, hex and oct can be set as default");
                return;
            }
            else
            {
                // Success prints no confirmation.
                WatchViewControl.SetDefaultIntegerViewMode(viewmode_pair.Key);
            }
        }

        private void PrintWatchHelp()
        {
            m_console.ConsoleOutput.Add("Available commands" +
                "\r\n" +
                ": ProjectPath(pp)" +
                "\r\n" +
                " TemplatePath(tp)" +
                "\r\n" +
                " IntegerViewMode(ivm)");
        }

        private void PrintConnectionsHelp()
        {
            m_console.ConsoleOutput.Add("No options: List all recent connections stored in the registry" +
                "\r\n" +
                "clear: Remove the list of recent connections from the registry" +
                "\r\n" +
                "add <IP address>: Add IP address to the list of recent connections" +
                "\r\n" +
                "last: The last connection");
        }
    }
}
