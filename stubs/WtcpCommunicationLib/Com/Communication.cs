// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CommonFramework.Logger;
using WtcpCommunicationLib.Arguments;

namespace WtcpCommunicationLib.Com
{
    /// <summary>
    /// One TCP link to a target. A request is one line of tab-separated fields; the reply is any
    /// number of data lines that start with '+', ended by a line "OK" or "ERR message".
    /// Requests from several threads are sent one at a time.
    /// </summary>
    public class Communication
    {
        /// <summary>
        /// The port that a target listens on unless it is told otherwise.
        /// </summary>
        public const ushort DEFAULT_PORT = 5200;

        private const int TIMEOUT_MS = 5000;

        private readonly object m_lock = new object();
        private readonly object m_statusLock = new object();
        private TcpClient m_client;
        private StreamReader m_reader;
        private StreamWriter m_writer;
        private volatile bool m_bConnected;

        public Communication(string ip, ushort port)
        {
            IpAddress = ip;
            Port = port;
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusEvent;

        public string IpAddress { get; }

        public ushort Port { get; }

        public bool IsConnected => m_bConnected;

        /// <summary>
        /// Opens the link; false when the target can't be reached.
        /// </summary>
        public Task<bool> ConnectAsync()
        {
            return Task.Run(() =>
            {
                lock (m_lock)
                {
                    Close();
                    var client = new TcpClient();
                    try
                    {
                        if (!client.ConnectAsync(IpAddress, Port).Wait(TIMEOUT_MS))
                        {
                            client.Close();
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        client.Close();
                        return false;
                    }
                    client.ReceiveTimeout = TIMEOUT_MS;
                    client.SendTimeout = TIMEOUT_MS;
                    m_client = client;
                    m_reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    m_writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                }
                SetConnected(true);
                return true;
            });
        }

        /// <summary>
        /// Closes the link without raising ConnectionStatusEvent.
        /// </summary>
        public void Disconnect()
        {
            lock (m_lock)
            {
                Close();
            }
            lock (m_statusLock)
            {
                if (!m_bConnected)
                    return;
                m_bConnected = false;
            }
            LogManager.Instance.Write($"Disconnected from {IpAddress}:{Port}");
        }

        /// <summary>
        /// Sends one request; null when the link is down or fails, which counts as a lost
        /// connection.
        /// </summary>
        public Task<Reply> RequestAsync(params string[] fields)
        {
            return Task.Run(() =>
            {
                Reply reply = null;
                lock (m_lock)
                {
                    if (m_client == null)
                        return null;
                    try
                    {
                        m_writer.WriteLine(string.Join("\t", fields.Select(f => (f ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '))));
                        m_writer.Flush();

                        var lines = new List<string>();
                        string answer;
                        while ((answer = m_reader.ReadLine()) != null && answer.StartsWith("+"))
                            lines.Add(answer.Substring(1));
                        if (answer == null)
                            throw new IOException("The target closed the connection.");
                        reply = new Reply(answer == "OK", answer.StartsWith("ERR") ? answer.Substring(3).Trim() : null, lines);
                    }
                    catch (Exception)
                    {
                        Close();
                    }
                }
                if (reply == null)
                    SetConnected(false);
                return reply;
            });
        }

        private void Close()
        {
            m_client?.Close();
            m_client = null;
            m_reader = null;
            m_writer = null;
        }

        private void SetConnected(bool connected)
        {
            lock (m_statusLock)
            {
                if (m_bConnected == connected)
                    return;
                m_bConnected = connected;
            }
            LogManager.Instance.Write((connected ? "Connected to " : "Connection lost to ") + $"{IpAddress}:{Port}");
            ConnectionStatusEvent?.Invoke(this, new ConnectionStatusEventArgs(connected));
        }
    }

    /// <summary>
    /// A target's answer to one request: Ok, the error text when it refused, and the data lines.
    /// </summary>
    public class Reply
    {
        public Reply(bool ok, string error, List<string> lines)
        {
            Ok = ok;
            Error = error;
            Lines = lines;
        }

        public bool Ok { get; }
        public string Error { get; }
        public List<string> Lines { get; }
    }
}
