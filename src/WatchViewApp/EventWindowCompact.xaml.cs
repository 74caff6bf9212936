/*
 * Shows the target's global fault, alarm and limit flags. The constructor starts a background loop
 * that reads the flags once a second while connected. The loop copies each reading into an
 * EventStatus on the UI thread, and that EventStatus is the window's data context. Closing the
 * window sets a flag that the loop checks before each pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading.Tasks;
using System.ComponentModel;
using Utility;
using WtcpWpfLibrary;
using WtcpCommunicationLib.Helpers;

namespace WatchViewApp
{
    /// <summary>
    /// Interaction logic for EventWindowCompact.xaml
    /// </summary>
    public partial class EventWindowCompact : Window
    {
        public EventWindowCompact(CommHelper comm_helper)
        {
            CommHelper = comm_helper;
            InitializeComponent();
            DataContext = m_status;
            // Polling begins as soon as the window is built, before it is shown.
            m_updater = Task.Run(() => { return UpdateEvents(); });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The loop sees the flag only at the top of a pass, so it can run one more read after
            // closing starts.
            m_bClosing = true;
            base.OnClosing(e);
        }

        async Task UpdateEvents()
        {
            while (!m_bClosing)
            {
                if (CommHelper.IsConnected)
                {
                    // A null reading leaves the previous flags as they are.
                    ushort? status = await EventsHelper.GetGlobalEventFlagsAsync(CommHelper.Comm);
                    if (status.HasValue)
                    {
                        // The properties are bound to the UI, so they are changed through the
                        // dispatcher rather than from the pool thread.
                        await Dispatcher.InvokeAsync(() =>
                        {
                            m_status.Update(status.Value);
                        });
                    }
                }
                // The delay also runs while disconnected, so the connection is rechecked about
                // once a second.
                await Task.Delay(1000);
            }
        }
        public CommHelper CommHelper { get; set; }
        public EventStatus Status => m_status;

        EventStatus m_status = new EventStatus();
        Task m_updater;
        bool m_bClosing;
    }
    public class EventStatus : ObservableObject
    {
        public EventStatus() { }
        public void Update(ushort status)
        {
            // Each flag reads one bit. For example, status 0x0006 sets limit and alarm and clears
            // fault.
            HasActiveLimit = (status & 0x0004) != 0;
            HasActiveAlarm = (status & 0x0002) != 0;
            HasActiveFault = (status & 0x0001) != 0;
        }
        public bool HasActiveFault
        {
            get => m_bHasActiveFault;
            set => SetProperty(ref m_bHasActiveFault, value);
        }
        public bool HasActiveAlarm
        {
            get => m_bHasActiveAlarm;
            set => SetProperty(ref m_bHasActiveAlarm, value);
        }
        public bool HasActiveLimit
        {
            get => m_bHasActiveLimit;
            set => SetProperty(ref m_bHasActiveLimit, value);
        }
        private bool m_bHasActiveLimit;
        private bool m_bHasActiveAlarm;
        private bool m_bHasActiveFault;
    }
}
