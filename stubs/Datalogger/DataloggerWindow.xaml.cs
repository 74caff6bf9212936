// Small working replacement of the maker's datalogger tool, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Win32;
using WtcpCommunicationLib.Com;
using WtcpWpfLibrary;

namespace Datalogger
{
    /// <summary>
    /// Shows and edits the target's datalogger: channels, period, state and the samples it holds.
    /// </summary>
    public partial class DataloggerWindow : Window
    {
        private const string REGISTRY_KEY = "Software\\Datalogger";
        private const string REGISTRY_VALUE = "DefaultDirectory";
        private const string CAPTION = "Datalogger";
        private const string FILE_FILTER = "XML files (*.xml)|*.xml|All files (*.*)|*.*";

        private readonly CommHelper m_commHelper;
        private List<string> m_channels = new List<string>();

        /// <summary>
        /// Creates the window for the target behind comm_helper; it reads the datalogger when it opens.
        /// </summary>
        public DataloggerWindow(CommHelper comm_helper)
        {
            m_commHelper = comm_helper;
            InitializeComponent();
        }

        /// <summary>
        /// Reads the datalogger's configuration and state from the target again.
        /// </summary>
        public async Task RefreshDatalogger()
        {
            Reply reply = await SendAsync(false, "dlconfig");
            if (reply == null)
                return;
            string[] fields = reply.Lines.Count > 0 ? reply.Lines[0].Split('\t') : new string[0];
            if (fields.Length < 3 || !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int period))
            {
                m_txtStatus.Text = "Unexpected reply from the target";
                return;
            }
            m_channels = reply.Lines.Count > 1
                ? reply.Lines[1].Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList()
                : new List<string>();
            m_txtState.Text = fields[0] == "1" ? "Running" : "Stopped";
            m_txtSamples.Text = fields[2];
            m_txtPeriod.Text = period.ToString(CultureInfo.InvariantCulture);
            m_txtChannels.Text = string.Join("\r\n", m_channels);
            m_txtStatus.Text = "Read at " + DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// The folder that Load/Save settings open in, or null when it is not set.
        /// </summary>
        public static string GetDefaultDirectoryFromRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                return key?.GetValue(REGISTRY_VALUE) as string;
            }
        }

        /// <summary>
        /// Stores the folder that Load/Save settings open in.
        /// </summary>
        public static void SaveDefaultDirectoryToRegistry(string path)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
            {
                key.SetValue(REGISTRY_VALUE, path ?? "");
            }
        }

        /// <summary>
        /// Forgets the folder that Load/Save settings open in; nothing happens when it is not set.
        /// </summary>
        public static void RemoveDefaultDirectoryFromRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY, true))
            {
                key?.DeleteValue(REGISTRY_VALUE, false);
            }
        }

        // Sends one request; null when the link failed or the target refused, which is shown
        // in the status line and, when show_error is set, in a message box.
        private async Task<Reply> SendAsync(bool show_error, params string[] fields)
        {
            Communication comm = m_commHelper?.Comm;
            Reply reply = comm == null ? null : await comm.RequestAsync(fields);
            if (reply == null)
            {
                m_txtStatus.Text = "Not connected";
                return null;
            }
            if (reply.Ok)
                return reply;
            string error = string.IsNullOrEmpty(reply.Error) ? fields[0] + " was refused" : reply.Error;
            m_txtStatus.Text = error;
            if (show_error)
                MessageBox.Show(this, error, CAPTION, MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }

        // The edited period and channels; false, after a message box, when the period is bad.
        private bool TryGetSettings(out int period, out List<string> channels)
        {
            channels = m_txtChannels.Text.Split('\r', '\n').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
            if (int.TryParse(m_txtPeriod.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out period) && period > 0)
                return true;
            MessageBox.Show(this, "The period must be a positive whole number of milliseconds.", CAPTION, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await RefreshDatalogger();
        }

        private async void OnRefresh(object sender, RoutedEventArgs e)
        {
            await RefreshDatalogger();
        }

        private async void OnWrite(object sender, RoutedEventArgs e)
        {
            if (!TryGetSettings(out int period, out List<string> channels))
                return;
            var fields = new List<string> { "dlwrite", period.ToString(CultureInfo.InvariantCulture) };
            fields.AddRange(channels);
            if (await SendAsync(true, fields.ToArray()) != null)
                await RefreshDatalogger();
        }

        private async void OnStart(object sender, RoutedEventArgs e)
        {
            if (await SendAsync(true, "dlstart") != null)
                await RefreshDatalogger();
        }

        private async void OnStop(object sender, RoutedEventArgs e)
        {
            if (await SendAsync(true, "dlstop") != null)
                await RefreshDatalogger();
        }

        private async void OnUpload(object sender, RoutedEventArgs e)
        {
            Reply reply = await SendAsync(true, "dldata");
            if (reply == null)
                return;
            var dialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*", DefaultExt = ".txt", FileName = "datalogger.txt" };
            if (dialog.ShowDialog(this) != true)
                return;
            try
            {
                File.WriteAllLines(dialog.FileName, new[] { string.Join("\t", m_channels) }.Concat(reply.Lines));
                m_txtStatus.Text = reply.Lines.Count + " samples saved to " + dialog.FileName;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnLoadSettings(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = FILE_FILTER, InitialDirectory = GetDefaultDirectoryFromRegistry() };
            if (dialog.ShowDialog(this) != true)
                return;
            try
            {
                XElement root = XElement.Load(dialog.FileName);
                if (root.Name != "DataloggerSettings" || !int.TryParse((string)root.Attribute("Period"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int period) || period <= 0)
                    throw new FormatException("The file is not a datalogger settings file.");
                List<string> channels = root.Elements("Channel").Select(c => (string)c.Attribute("Name") ?? throw new FormatException("A channel has no name.")).ToList();
                m_txtPeriod.Text = period.ToString(CultureInfo.InvariantCulture);
                m_txtChannels.Text = string.Join("\r\n", channels);
                m_txtStatus.Text = "Settings loaded; Write sends them to the target";
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Cannot load " + dialog.FileName + ":\n" + ex.Message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnSaveSettings(object sender, RoutedEventArgs e)
        {
            if (!TryGetSettings(out int period, out List<string> channels))
                return;
            var dialog = new SaveFileDialog { Filter = FILE_FILTER, DefaultExt = ".xml", InitialDirectory = GetDefaultDirectoryFromRegistry() };
            if (dialog.ShowDialog(this) != true)
                return;
            try
            {
                new XElement("DataloggerSettings", new XAttribute("Period", period),
                    channels.Select(c => new XElement("Channel", new XAttribute("Name", c)))).Save(dialog.FileName);
                m_txtStatus.Text = "Settings saved to " + dialog.FileName;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
