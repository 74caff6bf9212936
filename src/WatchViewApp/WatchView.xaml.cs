/*
 * Hosts the main watch window: it asks for a target address, connects through the reconnect
 * helper, and then polls every watch list's variables on a background task, feeding values to the
 * graph and the optional log file. The constructor builds the connection and graph before the XAML
 * is loaded, and the loaded handler starts polling. A connection-status event drives a cycle: on
 * loss, polling is paused and a reconnect task runs; on return, the project is saved to a temp
 * file and reloaded. Loading a project stops the background loop with the shared close flag,
 * replaces the watch lists, then restarts the loop. The rest wires ribbon commands, pane docking
 * and side windows to the shared CommHelper.
 */
using ControlLibrary;
using Datalogger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WtcpWpfLibrary;
using Helpers = WtcpCommunicationLib.Helpers;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ComponentModel;
using ConsoleTool;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Com;
using WtcpCommunicationLib.Arguments;
using System.Collections.Specialized;
using Controls = WatchView.Controls;


namespace WatchViewApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class WatchView : Window, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Combined with VERSION and a bracketed connection suffix to form the window title, both
        /// on reconnect and on disconnect.
        /// </summary>
        private readonly string TITLE = "WatchView";
        private readonly string VERSION = "1.24.0.2cec3133";

        /// <summary>
        /// Number of watch tabs created when the window loads, named Watch1 to Watch4.
        /// </summary>
        private const int DEFAULT_NUMBER_OF_WATCH_WINDOWS = 4;

        public event PropertyChangedEventHandler PropertyChanged;

        public CommHelper CommHelper { get; set; }

        public IGraphControl GraphControl => m_graph1;

        public ObservableCollection<VariableModel> Variables => m_variables;

        public ObservableCollection<RefreshRate> RefreshRates => m_refreshRates;

        /// <summary>
        /// Setting a rate copies its Sleep value into m_refreshRate, which the polling loop reads
        /// each cycle; a null value keeps the previous delay. This setter raises no
        /// PropertyChanged.
        /// </summary>
        public RefreshRate CurrentRefreshRate
        {
            get => m_currentRefreshRate;
            set
            {
                m_currentRefreshRate = value;
                if (value != null)
                {
                    m_refreshRate = value.Sleep;
                }
            }
        }

        /// <summary>
        /// Backed by m_bUpdateOn, which the background loop checks each cycle; false keeps the loop
        /// running but skips reads and logging.
        /// </summary>
        public bool UpdateEnabled
        {
            get => m_bUpdateOn;
            set => SetProperty(ref m_bUpdateOn, value);
        }

        public string LogFilePath
        {
            get => m_strLogFile; 
            set => SetProperty(ref m_strLogFile, value);
        }

        private readonly GraphWrapper m_graph1;

        private bool m_bUpdateOn = true;
        private bool m_bClose = false;

        private string m_strLogFile;

        private Task m_taskBackground = null;
        private Task m_taskReconnect = null;

        /// <summary>
        /// Milliseconds the polling loop aims to spend per cycle; it matches the first refresh-rate
        /// entry so the start value agrees with the initial selection.
        /// </summary>
        private int m_refreshRate = 100;
        private readonly ObservableCollection<RefreshRate> m_refreshRates = new ObservableCollection<RefreshRate>();
        private RefreshRate m_currentRefreshRate;

        private string m_strCurrentFileName;

        private string m_strIpAddress;
        private ushort m_nPort;

        /// <summary>
        /// Set from the UI thread whenever the watch list collection changes; the background loop
        /// sees it and re-copies the list on the dispatcher, then clears it there.
        /// </summary>
        private bool m_bVariableModelCollectionHasChanged = false;
        private readonly ObservableCollection<VariableModel> m_variables;

        private string m_connectionInfo;

        private readonly VariableLogging m_logging = new VariableLogging();

        private readonly WtcpReconnect m_reconnect;

        /// <summary>
        /// Extra column with shared size group "column1" that is inserted into layer0 while pane 1
        /// is docked, so the main layer reserves the docked pane's width.
        /// </summary>
        readonly ColumnDefinition column1CloneForLayer0;

        /// <summary>
        /// The order matters: the reconnect helper and graph exist before the connection dialog,
        /// and the dialog runs before InitializeComponent, so a cancel leaves the remaining fields
        /// and controls unset.
        /// </summary>
        public WatchView()
        {
            CommHelper = new CommHelper();

            // The reconnect helper reaches back into this window only through these delegates: it
            // can stop the polling loop, store new target and connection ids, set the title and
            // ask for a password, the last two marshalled to the UI thread.
            m_reconnect = new WtcpReconnect
            {
                CloseRequest = delegate () { m_bClose = true; },
                UpdateTargetAndConnectionIds = delegate (uint t, uint c) { CommHelper.TargetId = t; CommHelper.ConnectionId = c; },
                UpdateTitleBar = async delegate (string s) { await Dispatcher.InvokeAsync<string>(delegate () { return Title = TITLE + ' ' + VERSION + ' ' + s; }); },
                GetPassword = async delegate () { return await Dispatcher.InvokeAsync(() => { return GetPassword(); }); },
                AccessLevel = WtcpAccessLevel.Developer
            };

            // The graph's drop handler is set here so variables dragged onto the graph are routed
            // to OnObjectDroppedOnGraph.
            m_graph1 = new GraphWrapper(new Graph());
            m_graph1.GraphControl.HandleDroppedObject = OnObjectDroppedOnGraph;

            // The connection dialog runs before InitializeComponent. If the user cancels, Close()
            // is called on a window that is not yet shown, and the rest of the window is not built.
            if (!Connect())
                return;

            // The first entry, 100 ms, is the default; "Fastest" has a sleep of 0, which makes the
            // loop wait zero milliseconds between cycles.
            m_refreshRates.Add(new RefreshRate("100 ms", 100));
            m_refreshRates.Add(new RefreshRate("50 ms", 50));
            m_refreshRates.Add(new RefreshRate("20 ms", 20));
            m_refreshRates.Add(new RefreshRate("Fastest", 0));
            m_refreshRates.Add(new RefreshRate("250", 250));
            m_refreshRates.Add(new RefreshRate("500", 500));
            m_refreshRates.Add(new RefreshRate("1 s", 1000));
            m_refreshRates.Add(new RefreshRate("2 s", 2000));
            m_refreshRates.Add(new RefreshRate("5 s", 5000));
            m_refreshRates.Add(new RefreshRate("10 s", 10000));
            // Assigned to the field directly, bypassing the setter; m_refreshRate already holds
            // the matching 100.
            m_currentRefreshRate = m_refreshRates[0];

            this.InitializeComponent();

            m_refreshRateGallery.SelectedItem = m_refreshRates[0];

            //--- Clone for layer0 grid
            column1CloneForLayer0 = new ColumnDefinition();
            // Must match the SharedSizeGroup of the column it mirrors so both columns size
            // together.
            column1CloneForLayer0.SharedSizeGroup = "column1";

            // The window's variable list is the watch control's own collection, so tab changes in
            // the control and Load or Add here edit the same objects.
            m_variables = m_watchWindows.VariableModels;
            Variables.CollectionChanged += (s, e) => OnVariablesCollectionChanged(s, e);

            m_wfhost1.Child = m_graph1.GraphControl;
            m_graph1.GraphControl.Moveable = false;

            // The watch tabs are created only once the window has loaded.
            Loaded += (s, e) => OnLoaded();

            // Pane 1 starts docked, which also inserts the clone column into layer0.
            DockPane(1);
        }

        /// <summary>
        /// Handles a variable dropped on the graph: it adds the variable to the current watch tab,
        /// marks it for graphing, and moves its series to the graph area given by index. Any
        /// failing step, such as no current tab, a bit field, a refused drop or a missing variable
        /// or series, ends the handler with no further change.
        /// </summary>
        private async void OnObjectDroppedOnGraph(System.Windows.Forms.IDataObject in_data, int index)
        {
            // The graph is a Windows Forms control, so its data object is wrapped in a WPF
            // DataObject before the "Variable" format is read.
            IDataObject data = new DataObject(in_data);
            Controls.WatchViewControl watch_window = m_watchWindows?.GetCurrentWatchViewCtrl();
            if (watch_window == null)
                return;

            if(data.GetDataPresent("Variable"))
            {
                WtcpCommunicationLib.VariableInfo variableInfo = data.GetData("Variable") as WtcpCommunicationLib.VariableInfo;
                if (variableInfo == null)
                    return;

                if (variableInfo.BitSize != 0)
                {
                    MessageBox.Show("Bit fields cannot be added to the variable list.", "Error: Add variable failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // The -1 position is passed to the watch control's drop; a false result ends the
                // handler before any graph change.
                if (!await watch_window.DoDrop(variableInfo, -1))
                    return;

                // Rebuilds the name the watch list uses, e.g. path "motor" and name "speed" give
                // "motor.speed", and a blank path gives just "speed".
                string name = string.IsNullOrWhiteSpace(variableInfo.PathName) ? variableInfo.Name : variableInfo.PathName + '.' + variableInfo.Name;

                VariableViewWrapper new_variable = watch_window.Variables.FirstOrDefault(v => v.Name == name);
                if (new_variable == null)
                    return;

                // The series is looked up only after the variable is marked for graphing; if none
                // exists under that name the drop index is not applied.
                new_variable.Graph = true;

                GraphDataSeries series = m_graph1.GraphControl.GetDataSerie(name);
                if (series == null)
                    return;

                series.GraphIndex = index;
            }
        }

        /// <summary>
        /// Shows the connection dialog and, on OK, stores the address and port and creates a new
        /// communication object on CommHelper. On any other result it closes the window and returns
        /// false, which the constructor and the loaded handler use to stop.
        /// </summary>
        private bool Connect()
        {
            var dialog = new ConnectionDialog(StringTable.REGISTRY_KEY);
            bool? result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, so both false and null count as cancel.
            if (result != true)
            {
                Close();
                return false;
            }

            m_strIpAddress = dialog.IpAddress;
            m_nPort = dialog.Port;
            m_connectionInfo = $"{m_strIpAddress}:{m_nPort}";

            CommHelper.Comm = new WtcpCommunicationLib.Com.Communication(dialog.IpAddress, dialog.Port);

            return true;
        }

        /// <summary>
        /// Returns the stored "developer" password, or null when the password store cannot be
        /// loaded or has no such entry.
        /// </summary>
        private string GetPassword()
        {
            PassswordHelper passwordHelper = new PassswordHelper();

            if (passwordHelper.LoadPasswords() && passwordHelper.Passwords.TryGetValue("developer", out string password))
                return password;

            return null;
        }

        /// <summary>
        /// Connects in a loop: each failed full connection process reopens the connection dialog,
        /// and a cancel there ends the handler with the window closing. After connecting, it
        /// refreshes the variable tree, starts the polling loop and only then subscribes to
        /// connection status changes.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            bool connected = await m_reconnect.FullConnectionProcess(CommHelper.Comm);
            while(!connected)
            {
                if (!Connect())
                    return;

                connected = await m_reconnect.FullConnectionProcess(CommHelper.Comm);
            }

            m_variable_tree.RefreshVariableList();

            m_taskBackground = Task.Run(async () => await BackgroundTask());

            // Subscribed last, so status events only start being handled once polling is running.
            CommHelper.Comm.ConnectionStatusEvent += UpdateConnectionStatusHandler;
        }

        /// <summary>
        /// Status events arrive from the communication layer, so handling is moved onto the UI
        /// thread.
        /// </summary>
        private void UpdateConnectionStatusHandler(object s, ConnectionStatusEventArgs e)
        {
            Dispatcher.InvokeAsync(() => OnConnectionStatusChanged(e.IsConnected));
        }

        /// <summary>
        /// On reconnect, it subscribes again and reloads the project from a temp save; on
        /// disconnect, it pauses polling, unsubscribes so no further events are handled while the
        /// reconnect runs, and starts a background reconnect that calls back here with true on
        /// success.
        /// </summary>
        private async void OnConnectionStatusChanged(bool isConnected)
        {
            if (isConnected)
            {
                // Pairs with the unsubscribe in the disconnect branch below, restoring the handler
                // after a reconnect.
                CommHelper.Comm.ConnectionStatusEvent += UpdateConnectionStatusHandler;

                // dirty ...
                string temp_filename = m_strCurrentFileName;
                // A unique temp file holds the current watch lists and graph settings while the
                // variable tree is refreshed. Save also sets m_strCurrentFileName, which is why
                // the name is kept in temp_filename first.
                string oldProjectFilename = Path.GetTempPath() + Guid.NewGuid() + ".xml";
                Save(oldProjectFilename);
                m_variable_tree.RefreshVariableList();
                // Load is awaited, so the temp file is deleted only after it has been read, and
                // m_strCurrentFileName is restored after Load has set it to the temp name.
                await Load(oldProjectFilename, true);
                File.Delete(oldProjectFilename);
                m_strCurrentFileName = temp_filename;

                // Polling resumes only after the reload has replaced the watch lists.
                UpdateEnabled = true;

                Dispatcher.InvokeAsync(() => Title = $"{TITLE} {VERSION} [{m_strIpAddress}:{m_nPort}]");
                Dispatcher.InvokeAsync(async () => await UpdateDatalogger());

                return;
            }

            // The title is set through the dispatcher with a "[Disconnected]" suffix in place of
            // the address.
            Dispatcher.InvokeAsync(() => Title = TITLE + ' ' + VERSION + ' ' + "[Disconnected]");

            UpdateEnabled = false;

            // Unsubscribed before the reconnect task starts.
            CommHelper.Comm.ConnectionStatusEvent -= UpdateConnectionStatusHandler;

            // The reconnect runs on the thread pool with the last target and connection ids; a
            // failed attempt leaves the window disconnected with updates off.
            m_taskReconnect = Task.Run( async () =>
            {
                bool connected = await m_reconnect.ReconnectTask(CommHelper.Comm, CommHelper.TargetId, CommHelper.ConnectionId);
                if (connected)
                {
                    await Dispatcher.InvokeAsync(() => OnConnectionStatusChanged(true));
                }
            });
        }

        /// <summary>
        /// Creates the default watch tabs; nothing is created if the watch control is not present.
        /// </summary>
        protected void OnLoaded()
        {
            for (int i = 1; i <= DEFAULT_NUMBER_OF_WATCH_WINDOWS; ++i)
            {
                m_watchWindows?.AddWatchWindow($"Watch{i}");
            }
        }

        /// <summary>
        /// Polling loop run on the thread pool until m_bClose is set. Each cycle refreshes its
        /// private copy of the watch lists if they changed, starts every list's update, waits for
        /// all of them and logs the values. It then sleeps for whatever is left of the refresh
        /// period. When the loop ends it closes the log.
        /// </summary>
        private async Task BackgroundTask()
        {
            // Start time in seconds from the system tick count, passed to each update as the graph
            // time base.
            double time_offset = Environment.TickCount * 0.001;
            ObservableCollection<VariableModel> variable_models = new ObservableCollection<VariableModel>();
            while (!m_bClose)
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // The lists are copied on the dispatcher, so this thread never enumerates the
                // UI-owned collection while it changes.
                if (m_bVariableModelCollectionHasChanged)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                        variable_models.Clear();
                        foreach (var variable_model in Variables)
                        {
                            variable_models.Add(variable_model);
                        }

                        m_bVariableModelCollectionHasChanged = false;
                    });
                }

                if (m_bUpdateOn)
                {
                    // While the graph has no series the time base keeps moving, so the first added
                    // series starts near time zero.
                    if (m_graph1.GraphControl.DataSeries.Count == 0)
                    {
                        time_offset = Environment.TickCount * 0.001;
                    }

                    List<Task> tasks = new List<Task>();
                    // Each list's update runs concurrently; a null task is skipped.
                    foreach (VariableModel group in variable_models)
                    {
                        Task task = group.UpdateValues(time_offset);
                        if (task != null)
                            tasks.Add(task);
                    }

                    try
                    {
                        await Task.WhenAll(tasks);
                        // Logging happens only after every read of the cycle has completed, and is
                        // skipped if any read throws.
                        m_logging.Add(variable_models);
                    }
                    catch (Exception)
                    {
                        // A cancelled or failed read skips this round; polling goes on.
                    }
                }

                sw.Stop();
                // Sleeps the rest of the period, e.g. a 100 ms rate with a 30 ms cycle waits 70
                // ms, and a 150 ms cycle waits 0.
                await Task.Delay((int)Math.Max(m_refreshRate - sw.ElapsedMilliseconds, 0));
            }

            // The log is closed only after the loop exits, so stopping the loop through m_bClose
            // also closes it.
            m_logging.Close();
        }

        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Raises PropertyChanged only when the value differs by the default equality comparer,
        /// using the caller's property name.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        /*****************
         *      EVENTS   *
         *****************/


        public void Pane1Pin_Click(object sender, RoutedEventArgs e)
        {
            // A visible pane button means the pane is currently undocked, so the pin toggles
            // between the two states.
            if (pane1Button.Visibility != Visibility.Visible)
                UndockPane(1);
            else
                DockPane(1);
        }

        public void Pane2Pin_Click(object sender, RoutedEventArgs e)
        {
            if (pane2Button.Visibility != Visibility.Visible)
                UndockPane(2);
            else
                DockPane(2);
        }

        /// <summary>
        /// While pane 1 is undocked, hovering its button shows the pane on top of layer0.
        /// </summary>
        public void Pane1Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            //---Show layer1 and bring it to front
            layer1.Visibility = Visibility.Visible;
            Panel.SetZIndex(layer1, 1);
        }
        public void Pane2Button_MouseEnter(object sender, RoutedEventArgs e)
        {
            m_graphGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Entering the main area hides any pane that is undocked; docked panes stay visible.
        /// </summary>
        public void Layer0_MouseEnter(object sender, RoutedEventArgs e)
        {
            if(pane1Button.Visibility == Visibility.Visible)
                layer1.Visibility = Visibility.Hidden;

            if (pane2Button.Visibility == Visibility.Visible)
                m_graphGrid.Visibility = Visibility.Hidden;
        }

        public void Pane1_MouseEnter(object sender, RoutedEventArgs e)
        {
            if (pane2Button.Visibility == Visibility.Visible)
                m_graphGrid.Visibility = Visibility.Hidden;
        }

        public void Pane2_MouseEnter(object sender, RoutedEventArgs e)
        {
            if (pane1Button.Visibility == Visibility.Visible)
                layer1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Docking hides the pane's button and shows the upright pin; pane numbers other than 1 and
        /// 2 are ignored.
        /// </summary>
        public void DockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                pane1Button.Visibility = Visibility.Hidden;
                pane1PinImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WatchView;component/Resources/pin.png", UriKind.Relative));
                layer1.Visibility = Visibility.Visible;
                Panel.SetZIndex(layer1, 1);

                // Inserting the same clone twice would fail, so this relies on DockPane(1) and
                // UndockPane(1) alternating, as the pin toggle does.
                layer0.ColumnDefinitions.Insert(0, column1CloneForLayer0);
            }
            else if (paneNumber == 2)
            {
                m_graphGrid.Visibility = Visibility.Visible;
                pane2Button.Visibility = Visibility.Hidden;
                pane2PinImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WatchView;component/Resources/pin.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Undocking hides the pane, shows its button and the horizontal pin; pane 1 also gives its
        /// reserved column back to layer0.
        /// </summary>
        public void UndockPane(int paneNumber)
        {
            if (paneNumber == 1)
            {
                layer1.Visibility = Visibility.Hidden;
                pane1Button.Visibility = Visibility.Visible;
                pane1PinImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WatchView;component/Resources/pinHorizontal.png", UriKind.Relative));

                layer0.ColumnDefinitions.Remove(column1CloneForLayer0);
            }
            else if (paneNumber == 2)
            {
                m_graphGrid.Visibility = Visibility.Hidden;
                pane2Button.Visibility = Visibility.Visible;
                pane2PinImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WatchView;component/Resources/pinHorizontal.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Setting m_bClose ends the polling loop on its next check; the reconnect helper is closed
        /// and every other application window is closed before the base closing runs.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            m_bClose = true;

            m_reconnect.Close();

            foreach (Window window in Application.Current.Windows)
            {
                if (window != this)
                {
                    window.Close();
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Sets the first row of the sender's first visual child, which must be a Grid, to zero
        /// height.
        /// </summary>
        private void CollapseQuickAccessToolbar(object sender, RoutedEventArgs e)
        {
            // Ugly stuff as Ribbon doesn't support collapsing of Quick Access Toolbar
            ((Grid)System.Windows.Media.VisualTreeHelper.GetChild((DependencyObject)sender, 0)).RowDefinitions[0].Height = new GridLength(0);
        }

        /// <summary>
        /// Only raises the flag; the polling loop does the re-copy on its next cycle.
        /// </summary>
        private void OnVariablesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            m_bVariableModelCollectionHasChanged = true;
        }

        private void CommonCommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var openDlg = new OpenFileDialog()
            {
                DefaultExt = ".xml",
                Filter = "Xml File (.xml)|*.xml",
                InitialDirectory = WatchViewRegistry.GetProjectPathFromRegistry()
            };

            bool? result = openDlg.ShowDialog();
            if (result == true)
            {
                Load(openDlg.FileName, true);
            }
        }

        private void OpenNoGraphSettingsCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var openDlg = new OpenFileDialog()
            {
                DefaultExt = ".xml",
                Filter = "Xml File (.xml)|*.xml",
                InitialDirectory = WatchViewRegistry.GetProjectPathFromRegistry()
            };

            bool? result = openDlg.ShowDialog();
            if (result == true)
            {
                Load(openDlg.FileName, false);
            }
        }

        private void CommonCommandBinding_CanSave(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Without a current file name, Save falls back to Save As.
        /// </summary>
        private void SaveCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(m_strCurrentFileName))
            {
                SaveAs();
            }
            else
            {
                Save(m_strCurrentFileName);
            }
        }

        private void SaveAsCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SaveAs();
        }

        private void SaveAs()
        {
            var saveFileDialog = new SaveFileDialog()
            {
                FileName = "Save as",
                DefaultExt = ".xml",
                Filter = "Xml File (.xml)|*.xml",
                InitialDirectory = WatchViewRegistry.GetProjectPathFromRegistry()
            };

            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                Save(saveFileDialog.FileName);
            }
        }

        private void Save(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
                return;

            m_strCurrentFileName = filename;

            WatchViewProjectFile.SaveProjectFile(Variables, m_graph1.GraphControl, filename);
        }

        /// <summary>
        /// Reads the project first and returns with the graph cleared, the lists unchanged and
        /// polling still running if the file yields no lists. Otherwise it stops the polling loop,
        /// swaps in the loaded lists, selects the first tab and starts a new loop.
        /// </summary>
        private async Task Load(string filename, bool load_graph_settings = true)
        {
            // All graph series are removed before the file is read, even if the load then yields
            // nothing.
            m_graph1.GraphControl.RemoveAllGraphSeries();

            GraphConfig graphConfig;

            List<VariableModel> models;
            (models, graphConfig) = await WatchViewProjectFile.LoadProjectFile(filename, CommHelper, GraphControl, load_graph_settings);
            // An empty or unreadable project leaves the current file name unchanged.
            if (models == null || models.Count == 0)
                return;

            m_strCurrentFileName = filename;

            if (graphConfig != null && load_graph_settings)
            {
                m_graph1.GraphControl.LoadConfig(graphConfig);
            }

            // Shares the close flag with window closing; waiting for the task to complete before
            // touching Variables keeps the loop from polling a half-replaced list.
            m_bClose = true;
            while (!m_taskBackground.IsCompleted)
            {
                await Task.Delay(10);
            }

            Variables.Clear();

            foreach (VariableModel variable in models)
            {
                Variables.Add(variable);
            }

            // The collection was cleared and refilled, so the first tab is selected again.
            m_watchWindows.WindowHandler.SelectedIndex = 0;

            // The flag is cleared before the new loop starts, otherwise the new loop would exit at
            // once.
            m_bClose = false;
            m_taskBackground = Task.Run(async () => await BackgroundTask());
        }

        private async Task AddFile()
        {
            var addFileDialog = new OpenFileDialog()
            {
                DefaultExt = ".xml",
                Filter = "Xml File (.xml)|*.xml",
                InitialDirectory = WatchViewRegistry.GetTemplatePathFromRegistry(),
                Title = "Add variables from project file",
            };

            bool? result = addFileDialog.ShowDialog();
            if (result == true)
            {
                await Add(addFileDialog.FileName);
            }
        }

        /// <summary>
        /// Adds the lists of a project file to the current ones without graph settings and without
        /// stopping polling; an empty result adds nothing.
        /// </summary>
        private async Task Add(string filename)
        {
            (List<VariableModel> models, _) = await WatchViewProjectFile.LoadProjectFile(filename, CommHelper, GraphControl, false);
            if (models == null || models.Count == 0)
                return;

            await Dispatcher.InvokeAsync(() =>
            {
                // Models from the file are merged by position into the existing watch windows, and
                // names already present are skipped. A model beyond the open windows is added as a
                // new window.
                int index = 0;
                foreach (VariableModel vmTemp in models)
                {
                    // A file list past the open tabs is appended and then becomes vM itself, so
                    // its variables all match by name and none are added twice. With four tabs and
                    // five lists in the file, lists one to four merge and the fifth becomes a new
                    // tab.
                    if (index == Variables.Count)
                        Variables.Add(vmTemp);
                    VariableModel vM = Variables[index++];
                    foreach (VariableViewWrapper variable in vmTemp.Variables)
                    {
                        if (!vM.Variables.Any(v => v.Name == variable.Name))
                        {
                            vM.Variables.Add(variable);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Remove All is disabled while logging, with no selected tab, or when the selected tab has
        /// no variables.
        /// </summary>
        private void CanRemoveAll(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (m_watchWindows == null || m_watchWindows.WindowHandler.SelectedContent == null || m_logging.Enabled)
            {
                e.CanExecute = false;
                return;
            }

            VariableModel watch = m_watchWindows.WindowHandler.SelectedContent as VariableModel;
            if (watch == null || watch.Variables.Count == 0)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        private void RemoveAllExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            RemoveAllVariables();
        }

        private async void AddCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            await AddFile();
        }

        private void AnyVariableSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = AnyVariableSelected();
        }

        private void RemoveSelectedExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows?.RemoveSelectedVariables();
        }

        private void SetHexModeExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows.SetViewMode(VariableContainer.ViewModes.HEXADECIMAL);
        }

        private void SetHexPadModeExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows.SetViewMode(VariableContainer.ViewModes.HEXADECIMAL_PADDED);
        }

        private void SetDecModeExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows.SetViewMode(VariableContainer.ViewModes.DECIMAL);
        }

        private void SetBinModeExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows.SetViewMode(VariableContainer.ViewModes.BINARY);
        }

        private void SetFloatMode(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            m_watchWindows.SetFloatMode(e.Parameter as string);
        }

        private void SetColor(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Drawing.Color color = System.Drawing.Color.FromName(e.Parameter as string);
            m_watchWindows.SetVariableColor(color);
        }

        private void CanOpenDataloggerWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenDataloggerWindowExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            DataloggerWindow dataloggerWindow = new DataloggerWindow(this.CommHelper);
            dataloggerWindow.Title = "Datalogger [" + m_connectionInfo + "]";
            dataloggerWindow.Show();
        }

        private void CanStartStopLogging(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_logging.Enabled || !string.IsNullOrWhiteSpace(LogFilePath);
        }

        /// <summary>
        /// Toggles logging from the current state; while logging is on, every watch list is locked
        /// against adding and removing variables, so the logged columns stay fixed.
        /// </summary>
        private void StartStopLoggingExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The label names the next action: after enabling it reads "Disable", after disabling
            // it reads "Enable".
            m_btnEnableDisableLogging.Label = (m_logging.Enabled) ? "Enable" : "Disable";
            bool enabled = !m_logging.Enabled;

            foreach (VariableModel variable in Variables)
                variable.CanAddRemove = !enabled; 

            if (enabled)
                m_logging.Start(LogFilePath);
            else
                m_logging.CloseAndFinalize();
        }

        /// <summary>
        /// The log file path can be changed only while logging is off.
        /// </summary>
        private void CanBrowseForLogFile(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = m_logging.Enabled == false;
        }

        private void BrowseForLogFileExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog()
            {
                FileName = "Create log file",
                DefaultExt = ".txt",
                Filter = "Log File (.txt)|*.txt"
            };

            bool? result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                LogFilePath = saveFileDialog.FileName;
            }
        }

        private void CanRemoveSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Removing variables is also blocked while logging, matching the locked watch lists.
            e.CanExecute= AnyVariableSelected() && m_logging.Enabled == false;
        }

        private void CanOpenConsole(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ConsoleOpenExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ConsoleTool.Console console = new ConsoleTool.Console(CommHelper);
            console.Show();
        }

        private void CanResetFault(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CommHelper.IsConnected;
        }

        private async void ResetFaultExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            await WtcpCommunicationLib.Helpers.EventsHelper.ResetFaultsAsync(CommHelper.Comm);
        }

        private void CanResetAlarm(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CommHelper.IsConnected;
        }

        private async void ResetAlarmExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            await WtcpCommunicationLib.Helpers.EventsHelper.ResetAlarmsAsync(CommHelper.Comm);
        }

        private void CanOpenEventWindow(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CommHelper.IsConnected;
        }

        private void OpenEventWindowCompactExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            EventWindowCompact window = new EventWindowCompact(CommHelper);
            window.Show();
        }

        private void CanOpenEventLog(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CommHelper.IsConnected;
        }

        private void OpenEventLogExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            WtcpWpfLibrary.EventLog window = new WtcpWpfLibrary.EventLog(CommHelper);
            window.Title = "EventLog [" + m_connectionInfo + "]";
            window.Show();
        }
        private bool AnyVariableSelected()
        {
            return m_watchWindows?.AnyVariableSelected() == true;
        }

        private void RemoveAllVariables()
        {
            m_watchWindows?.RemoveAllVariables();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Closes and finalizes the log only when called with disposing true; disposedValue makes
        /// later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_logging.CloseAndFinalize();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        protected Controls.WatchViewControl GetCurrentWatchViewCtrl()
        {
            return m_watchWindows?.GetCurrentWatchViewCtrl();
        }

        /// <summary>
        /// Refreshes every open datalogger window in turn, one at a time; it is called after a
        /// reconnect.
        /// </summary>
        private async Task UpdateDatalogger()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is DataloggerWindow datalogger_window)
                {
                    await datalogger_window.RefreshDatalogger();
                }
            }
        }

        private void CanAddVariableFromName(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CommHelper.IsConnected;
        }

        /// <summary>
        /// Opens the name-entry dialog centred on this window and, on OK, hands the entered names
        /// to the watch control to add.
        /// </summary>
        private async void AddVariablesFromName_Execute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            AddVariablesFromName add_variable_names = new AddVariablesFromName()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            bool? result = add_variable_names.ShowDialog();
            if (result == true)
            {
                List<string> names = add_variable_names.GetVariableNames();
                await m_watchWindows.AddVariablesByName(names);
            }
        }
    }
}
