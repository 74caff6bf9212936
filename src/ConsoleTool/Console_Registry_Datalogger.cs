/*
 * Handles the arguments of "local::registry datalogger" (or dl) for the datalogger's default
 * load/save directory stored in the registry. Unlike the groups built on the base class, it keeps
 * the subcommand in the list, so tokens[0] is directory or dir, tokens[1] is the action and
 * tokens[2] is the path. Reads and writes go through static DataloggerWindow methods, and every
 * message goes to the shared ConsoleContent.
 */
using Datalogger;
using System.Collections.Generic;

namespace ConsoleTool
{
    public class Console_Registry_Datalogger
    {
        private ConsoleContent m_console;

        public Console_Registry_Datalogger(ConsoleContent console)
        {
            m_console = console;
        }

        public void ParseCommand(List<string> tokens)
        {
            // no console we can't console
            if (m_console == null) return;

            // An empty list prints the help.
            if (tokens.Count == 0)
            {
                PrintHelp();
                return;
            }

            string command = tokens[0];

            switch (command)
            {
                case "directory":
                case "dir":

                    // With only the directory word, shows the stored path or a notice when it is
                    // blank.
                    if (tokens.Count == 1)
                    {
                        string path = DataloggerWindow.GetDefaultDirectoryFromRegistry();

                        if (string.IsNullOrWhiteSpace(path))
                        {
                            m_console.ConsoleOutput.Add("No default directory set");
                        }
                        else
                        {
                            m_console.ConsoleOutput.Add("Default directory for load/save datalogger settings: " + path);
                        }

                        return;
                    }

                    switch (tokens[1])
                    {
                        case "set":
                            // Needs exactly three tokens, for example [dir, set, c:\tmp]; a quoted
                            // path with spaces stays one token.
                            if (tokens.Count == 3)
                            {
                                DataloggerWindow.SaveDefaultDirectoryToRegistry(tokens[2]);
                                m_console.ConsoleOutput.Add("Default directory set to: " + tokens[2]);
                            }
                            else
                            {
                                m_console.ConsoleOutput.Add("Syntax error, no directory specified");
                            }
                            break;
                        case "reset":
                            DataloggerWindow.RemoveDefaultDirectoryFromRegistry();
                            m_console.ConsoleOutput.Add("Datalogger default directory reset");
                            break;
                        case "show":
                            // Prints the stored value as it is, without the blank check used
                            // above.
                            m_console.ConsoleOutput.Add(DataloggerWindow.GetDefaultDirectoryFromRegistry());
                            break;
                        case "help":
                        // Unknown actions fall through to this help.
                        default:
                            m_console.ConsoleOutput.Add("Available commands:" +
                                "\r\n" +
                                "*Set <path>: Set default directory for loading/saving datalogger settings" +
                                "\r\n" +
                                "*Reset: Clear the default directory settings" + 
                                "\r\n" +
                                "*Show: Show the current folder setting" +
                                "\r\n" +
                                "*Help: List available commands." +
                                "\r\n" +
                                "To call one of the commands (example set) use:" +
                                "\r\n" +
                                "local::registry dl set C:\\tmp");
                            break;
                    }
                    break;
                case "help":
                    PrintHelp();
                    break;
                // Unknown top-level words produce no output.
                default:
                    break;
            }
        }

        private void PrintHelp()
        {
            m_console.ConsoleOutput.Add("Available commands:" +
                "\r\n" +
                "directory(dir) set|reset|show|help" +
                "\r\n" +
                "help");
        }
    }
}
