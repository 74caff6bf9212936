// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Threading.Tasks;
using CommonFramework.Logger;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Com;
using WtcpCommunicationLib.Helpers;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// Connects and logs in to a target, the first time and again after the link was lost.
    /// </summary>
    public class WtcpReconnect
    {
        private volatile bool m_bClosed;

        /// <summary>
        /// Called when another target answers on the address after a loss.
        /// </summary>
        public Action CloseRequest { get; set; }

        /// <summary>
        /// Receives the target id and the connection id of each successful login.
        /// </summary>
        public Action<uint, uint> UpdateTargetAndConnectionIds { get; set; }

        public Func<string, Task> UpdateTitleBar { get; set; }

        /// <summary>
        /// Asked for a password when the target refuses a login without one.
        /// </summary>
        public Func<Task<string>> GetPassword { get; set; }

        public WtcpAccessLevel AccessLevel { get; set; }

        /// <summary>
        /// Connects and logs in; false when the target can't be reached or refuses the login.
        /// </summary>
        public async Task<bool> FullConnectionProcess(Communication comm)
        {
            (uint TargetId, uint ConnectionId)? ids = await ConnectAndLogin(comm).ConfigureAwait(false);
            if (ids == null)
                return false;
            UpdateTargetAndConnectionIds?.Invoke(ids.Value.TargetId, ids.Value.ConnectionId);
            if (UpdateTitleBar != null)
                await UpdateTitleBar($"[{comm.IpAddress}:{comm.Port}]").ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Tries about once a second until a target answers and accepts the login. True when it
        /// is the same target; another target gets CloseRequest and false, as does Close.
        /// </summary>
        public async Task<bool> ReconnectTask(Communication comm, uint targetId, uint connectionId)
        {
            LogManager.Instance.Write($"Reconnecting to {comm.IpAddress}:{comm.Port} (target {targetId}, connection {connectionId})");
            while (!m_bClosed)
            {
                (uint TargetId, uint ConnectionId)? ids = await ConnectAndLogin(comm).ConfigureAwait(false);
                if (ids != null && !m_bClosed)
                {
                    if (ids.Value.TargetId != targetId)
                    {
                        comm.Disconnect();
                        CloseRequest?.Invoke();
                        return false;
                    }
                    UpdateTargetAndConnectionIds?.Invoke(ids.Value.TargetId, ids.Value.ConnectionId);
                    return true;
                }
                await Task.Delay(1000).ConfigureAwait(false);
            }
            return false;
        }

        /// <summary>
        /// Ends the reconnection tries.
        /// </summary>
        public void Close()
        {
            m_bClosed = true;
        }

        private async Task<(uint TargetId, uint ConnectionId)?> ConnectAndLogin(Communication comm)
        {
            if (!await comm.ConnectAsync().ConfigureAwait(false))
                return null;
            (uint TargetId, uint ConnectionId)? ids = await CommonHelper.LoginAsync(comm, AccessLevel, "").ConfigureAwait(false);
            if (ids == null && comm.IsConnected && GetPassword != null)
            {
                string password = await GetPassword().ConfigureAwait(false);
                if (password != null)
                    ids = await CommonHelper.LoginAsync(comm, AccessLevel, password).ConfigureAwait(false);
            }
            if (ids == null)
                comm.Disconnect();
            return ids;
        }
    }
}
