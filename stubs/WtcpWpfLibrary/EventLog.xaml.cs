// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System.Collections.Generic;
using System.Windows;
using WtcpCommunicationLib.Helpers;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// Shows the target's event log, read when the window opens and on Refresh.
    /// </summary>
    public partial class EventLog : Window
    {
        private readonly CommHelper m_commHelper;

        /// <summary>
        /// Creates the window; the log is read once it is shown.
        /// </summary>
        public EventLog(CommHelper comm_helper)
        {
            m_commHelper = comm_helper;
            InitializeComponent();
        }

        // A failed read keeps the rows shown.
        private async void OnRefresh(object sender, RoutedEventArgs e)
        {
            List<EventLogEntry> entries = await EventsHelper.GetEventLogAsync(m_commHelper?.Comm);
            if (entries != null)
                m_grid.ItemsSource = entries;
        }
    }
}
