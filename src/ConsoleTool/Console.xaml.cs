/*
 * Hosts a console window where the user types after a prompt and Return hands the line to the
 * ConsoleContent view model, which raises CommandEntered back into OnCommand. Lines starting with
 * "local::" are split into tokens and dispatched through a dictionary to the logging, registry and
 * system command groups or to the built-in quit and help. Any other line is sent over
 * CommHelper.Comm and the reply is added to the output. Preview-key and selection handlers keep
 * the caret and selection after the prompt and drive history recall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WtcpWpfLibrary;

namespace ConsoleTool
{
    /// <summary>
    /// Interaction logic for Console.xaml
    /// </summary>
    public partial class Console : Window
    {
        /// <summary>
        /// Set before the command groups are built, because each group receives it in its
        /// constructor.
        /// </summary>
        public CommHelper CommHelper { get; private set; }
        private Console_Registry m_registry_commands;
        private Console_Logging m_logging_commands;
        private Console_System m_system_commands;

        /// <summary>
        /// Shared view model: it becomes the DataContext, and every command group writes its output
        /// into this same instance.
        /// </summary>
        private ConsoleContent m_console = new ConsoleContent();
        private readonly string CONSOLE_CMD_COMPLETED_INDICATOR = "CONSOLE_CMD_COMPLETED";

        /// <summary>
        /// Keys are lowercase because HandleLocalCommands lowercases the whole line before the
        /// lookup.
        /// </summary>
        private Dictionary<string, Action<List<string>>> m_commands;

        public Console(CommHelper comm_helper)
        {
            CommHelper = comm_helper;
            InitializeComponent();

            this.DataContext = m_console;
            // Key handling and focus wait until load, so InputBlock exists and can take focus.
            this.Loaded += MainWindow_Loaded;

            m_console.CommandEntered += OnCommand;

            // Initialize the command groups
            m_registry_commands = new Console_Registry(m_console, CommHelper);
            m_logging_commands = new Console_Logging(m_console, CommHelper);
            m_system_commands = new Console_System(m_console, CommHelper);

            // intialize the console commands
            m_commands = new Dictionary<string, Action<List<string>>>()
            {
                { "logging", (List<string> tokens) => { m_logging_commands.ParseCommand(tokens); } },
                { "registry", (List<string> tokens) => { m_registry_commands.ParseCommand(tokens); } },
                { "system", (List<string> tokens) => { m_system_commands.ParseCommand(tokens); } },
                { "test", (List<string> tokens) => { HandleTestCommand(tokens); } },
                { "quit", (List<string> tokens) => { HandleQuitCommand(tokens); } },
                { "help", (List<string> tokens) => { PrintHelp(); } }
            };
        }

        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InputBlock.KeyDown += InputBlock_KeyDown;
            InputBlock.Focus();
            // Puts the caret after the prompt text rather than before it.
            InputBlock.Select(InputBlock.Text.Length, 0);
        }

        private void InputBlock_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Copies the box text into ConsoleInput so RunCommand reads the current line.
                // RunCommand raises CommandEntered synchronously, so OnCommand starts before the
                // caret move below.
                m_console.ConsoleInput = InputBlock.Text;
                m_console.RunCommand();

                InputBlock.Focus();
                InputBlock.Select(InputBlock.Text.Length, 0);

                Scroller.ScrollToBottom();
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Left) || (e.Key == Key.Back))
            {
                // Stops the caret moving into the prompt, or Backspace deleting it: with prompt
                // ">" and the caret at 1, Backspace is swallowed.
                if (InputBlock.CaretIndex <= m_console.Prompt.Length)
                {
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Home)
            {
                // Home lands just after the prompt instead of at column 0.
                InputBlock.CaretIndex = m_console.Prompt.Length;
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                // History replaces ConsoleInput through the binding, then the caret is put at the
                // end of the recalled text.
                m_console.HistoryUp();
                InputBlock.Focus();
                InputBlock.Select(InputBlock.Text.Length, 0);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                m_console.HistoryDown();
                InputBlock.Focus();
                InputBlock.Select(InputBlock.Text.Length, 0);
                e.Handled = true;

            }
        }

        private void OnFocus(object sender, RoutedEventArgs e)
        {
            InputBlock.Focus();
        }

        private async void OnCommand(object sender, CommandEventArgs e)
        {
            // The prefix check ignores case. The seven removed characters are "local::", and the
            // rest is trimmed and lowercased, quoted text included.
            if(e.Command.ToLower().StartsWith("local::"))
            {
                HandleLocalCommands(e.Command.Trim().ToLower().Remove(0, 7));
            }
            else
            {
                // Any other line goes to the remote side, and a null reply is taken as failure.
                string data = await WtcpCommunicationLib.Helpers.CommonHelper.CommandLineAsync(CommHelper.Comm, e.Command);

                if (data == null)
                {
                    m_console.ConsoleOutput.Add("Failed running command...");

                    InputBlock.Focus();
                    InputBlock.Select(InputBlock.Text.Length, 0);

                    Scroller.ScrollToBottom();

                    return;
                }
                else if (data == CONSOLE_CMD_COMPLETED_INDICATOR)
                {
                    // A reply that is only the completion marker produces no output, and this
                    // return also skips the refocus and scroll at the end.
                    return;
                }

                // The marker is removed wherever it appears in the reply before the reply is
                // shown.
                m_console.ConsoleOutput.Add(data.Replace(CONSOLE_CMD_COMPLETED_INDICATOR, ""));
            }

            InputBlock.Focus();
            InputBlock.Select(InputBlock.Text.Length, 0);

            Scroller.ScrollToBottom();
        }

        private void HandleLocalCommands(string commands)
        {
            // Splitting on quotes puts quoted text at odd indexes, kept whole, and bare text at
            // even indexes, split on spaces. Example: registry dl set "c:\my dir" gives [registry,
            // dl, set, c:\my dir], and the empty piece after the last quote adds no token.
            List<string> tokens = commands.Split('\"')
                              .Select((element, index) => index % 2 == 0
                                ? element.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                                : new string[] { element })
                              .SelectMany(element => element).ToList();

            if (tokens == null || tokens.Count == 0) return;

            string command = tokens[0];

            // The command name is removed so the group sees only its own arguments.
            tokens.RemoveAt(0);

            // An unknown name prints the top-level help rather than an error.
            if (m_commands.ContainsKey(command)) m_commands[command](tokens);
            else PrintHelp();
        }

        private void PrintHelp()
        {
            m_console.ConsoleOutput.Add("Available commands:\r\n local::Logging\r\n local::Registry\r\n local::System\r\n local::Quit\r\n local::Help");
        }

        private void HandleQuitCommand(List<string> tokens)
        {
            Close();
        }

        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Moves a selection that starts inside the prompt so it starts at the prompt's end.
            if (InputBlock.SelectionStart >= 0 && InputBlock.SelectionStart < m_console.Prompt.Length)
            {
                InputBlock.SelectionStart = m_console.Prompt.Length;
            }
        }

        private async void HandleTestCommand(List<string> tokens)
        {
            // Only waits 10 ms and adds no output.
            await Task.Delay(10);
        }
    }

}
