// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WtcpCommunicationLib.Com;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// Asks for the target's address and port, offering the recent connections kept in the
    /// registry under HKCU\Software\&lt;registry key&gt;.
    /// </summary>
    public partial class ConnectionDialog : Window
    {
        private const string RECENT_CONNECTIONS = "RecentConnections";
        private const string LAST_CONNECTION = "LastConnection";
        private const int MAX_CONNECTIONS = 10;

        private readonly string m_registryKey;

        /// <summary>
        /// Fills the list from the registry key and preselects the last connection.
        /// </summary>
        public ConnectionDialog(string registryKey)
        {
            InitializeComponent();
            m_registryKey = registryKey;
            List<string> connections = GetConnectionsFromRegistry(registryKey);
            m_address.ItemsSource = connections;
            m_port.Text = Communication.DEFAULT_PORT.ToString();
            string last = GetLastConnectionFromRegistry(registryKey) ?? connections.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(last))
            {
                m_address.Text = last;
                ShowPort(last);
            }
        }

        /// <summary>
        /// The chosen address, set when the dialog ends with OK.
        /// </summary>
        public string IpAddress { get; private set; }

        /// <summary>
        /// The chosen port, set when the dialog ends with OK.
        /// </summary>
        public ushort Port { get; private set; }

        /// <summary>
        /// The recent connections, most recent first; empty when there are none.
        /// </summary>
        public static List<string> GetConnectionsFromRegistry(string key)
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\" + key))
            {
                string[] connections = reg?.GetValue(RECENT_CONNECTIONS) as string[];
                return connections?.Where(c => !string.IsNullOrWhiteSpace(c)).ToList() ?? new List<string>();
            }
        }

        /// <summary>
        /// Forgets the recent connections.
        /// </summary>
        public static void ClearRecentConnections(string key)
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\" + key, true))
            {
                reg?.DeleteValue(RECENT_CONNECTIONS, false);
            }
        }

        /// <summary>
        /// Puts the connection first in the recent ones (at most 10, no duplicates) and makes it
        /// the last connection.
        /// </summary>
        public static void SaveToRegistry(string connection, string key)
        {
            connection = connection?.Trim();
            if (string.IsNullOrEmpty(connection))
                return;
            List<string> connections = GetConnectionsFromRegistry(key);
            connections.RemoveAll(c => string.Equals(c.Trim(), connection, StringComparison.OrdinalIgnoreCase));
            connections.Insert(0, connection);
            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey("Software\\" + key))
            {
                reg.SetValue(RECENT_CONNECTIONS, connections.Take(MAX_CONNECTIONS).ToArray(), RegistryValueKind.MultiString);
                reg.SetValue(LAST_CONNECTION, connection);
            }
        }

        /// <summary>
        /// The last connection, or null when none is stored.
        /// </summary>
        public static string GetLastConnectionFromRegistry(string key)
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\" + key))
            {
                return reg?.GetValue(LAST_CONNECTION) as string;
            }
        }

        // Splits "address:port"; port is null when there is no single ':'.
        private static string SplitConnection(string connection, out string port)
        {
            int index = connection.IndexOf(':');
            port = null;
            if (index < 0 || index != connection.LastIndexOf(':'))
                return connection.Trim();
            port = connection.Substring(index + 1).Trim();
            return connection.Substring(0, index).Trim();
        }

        private void ShowPort(string connection)
        {
            SplitConnection(connection, out string port);
            if (port != null)
                m_port.Text = port;
        }

        // Raised by the address box's text, whether typed or picked from the recent list.
        private void OnAddressChanged(object sender, TextChangedEventArgs e)
        {
            if (e.OriginalSource is TextBox address)
                ShowPort(address.Text);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            string address = SplitConnection(m_address.Text ?? string.Empty, out _);
            if (address.Length == 0 || Uri.CheckHostName(address) == UriHostNameType.Unknown)
            {
                MessageBox.Show(this, "Please enter a valid address.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!ushort.TryParse(m_port.Text.Trim(), out ushort port))
            {
                MessageBox.Show(this, "Please enter a port from 0 to 65535.", Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            SaveToRegistry(address + ":" + port, m_registryKey);
            IpAddress = address;
            Port = port;
            DialogResult = true;
        }
    }
}
