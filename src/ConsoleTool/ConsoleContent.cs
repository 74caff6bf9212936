/*
 * Holds the view model for the console window: the prompt, the current input line with the prompt
 * included, the output lines and a command history. RunCommand echoes the input, strips the
 * prompt, records non-blank commands in history and raises CommandEntered, then resets the input
 * to the bare prompt. HistoryUp and HistoryDown move an offset back from the newest history entry,
 * where 0 means an empty line, and RunCommand resets that offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Utility;

namespace ConsoleTool
{
    /// <summary>
    /// View model for console
    /// </summary>
    public class ConsoleContent : ObservableObject
    {
        private string m_strPrompt = ">";
        private string consoleInput;
        /// <summary>
        /// The output starts with one hint line.
        /// </summary>
        private ObservableCollection<string> consoleOutput = new ObservableCollection<string>() { "Enter help for Signal Server commands and local::help for local commands." };
        private ObservableCollection<string> m_lstHistory = new ObservableCollection<string>();
        /// <summary>
        /// Offset back from the newest entry: 0 is the live empty line, 1 the last command, and
        /// Count the oldest.
        /// </summary>
        private int m_nCurrentHistoryIndex = 0;

        // Define events
        public event EventHandler<CommandEventArgs> CommandEntered;

        public ConsoleContent()
        {
            // Initialize the console input with the prompt
            consoleInput = m_strPrompt;
        }

        public string Prompt
        {
            get { return m_strPrompt; }
            set
            {
                SetProperty(ref m_strPrompt, value);
            }
        }

        public string ConsoleInput
        {
            get { return consoleInput; }
            set
            {
                consoleInput = value;
                // Raise property changed event
                OnPropertyChanged("ConsoleInput");
            }
        }

        public ObservableCollection<string> ConsoleOutput
        {
            get { return consoleOutput; }
            set
            {
                consoleOutput = value;
                // Raise property changed event
                OnPropertyChanged("ConsoleOutput");
            }
        }

        public void HistoryUp()
        {
            // Stops at the oldest entry. Example with history [a, b, c]: the offset goes 0→1 and
            // shows "c", then 2 shows "b", then 3 shows "a", and a further Up stays at "a".
            if (m_nCurrentHistoryIndex >= m_lstHistory.Count)
            {
                return;
            }

            m_nCurrentHistoryIndex++;

            ConsoleInput = m_strPrompt + m_lstHistory[m_lstHistory.Count - m_nCurrentHistoryIndex];

        }

        public void HistoryDown()
        {
            // Already at the live line, so there is nothing newer.
            if (m_nCurrentHistoryIndex <= 0) return;

            m_nCurrentHistoryIndex--;

            // Back to offset 0: the line shows only the prompt, with no recalled text.
            if (m_nCurrentHistoryIndex == 0)
            {
                ConsoleInput = m_strPrompt;
                return;
            }

            ConsoleInput = m_strPrompt + m_lstHistory[m_lstHistory.Count - m_nCurrentHistoryIndex];
        }

        public void RunCommand()
        {
            // A new command restarts history navigation from the newest entry.
            m_nCurrentHistoryIndex = 0;

            if (ConsoleInput == null)
            {
                ConsoleInput = m_strPrompt;
            }

            // Echoes the full line, prompt included.
            ConsoleOutput.Add(ConsoleInput);

            // Create command by removing prompt
            string sCommand = ConsoleInput.Remove(0, m_strPrompt.Length);

            // Notify view model subscribers about command
            if (string.IsNullOrWhiteSpace(sCommand) == false)
            {
                m_lstHistory.Add(sCommand);
                RaiseCommandEntered(sCommand);
            }

            // Reset the console input
            ConsoleInput = m_strPrompt;
        }

        private void RaiseCommandEntered(string command)
        {
            // Copying the delegate first keeps a subscriber that is removed between the check and
            // the call from leaving a null to invoke.
            EventHandler<CommandEventArgs> handler = CommandEntered;

            // Raise the event if there are any subscribers
            if (handler != null)
            {
                handler(this, new CommandEventArgs(command));
            }
        }
    }

    /// <summary>
    /// Argument class that holds the command entered by the user.
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        public String Command { get; private set; }

        public CommandEventArgs(String command)
        {
            this.Command = command;
        }
    }
}
