// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;

namespace WtcpCommunicationLib.Arguments
{
    /// <summary>
    /// Tells whether the link to the target came up or went down.
    /// </summary>
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusEventArgs(bool is_connected)
        {
            IsConnected = is_connected;
        }

        public bool IsConnected { get; }
    }
}
