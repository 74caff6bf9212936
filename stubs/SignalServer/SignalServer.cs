// Stand-in for the controller (the target) that WatchView connects to: a plain simulation, not a
// rebuild of any controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SignalServer
{
    /// <summary>
    /// Serves the simulated target to several clients at once on 127.0.0.1. A request is one line
    /// of tab-separated fields; the reply is its data lines, each starting with '+', then "OK" or
    /// "ERR message".
    /// </summary>
    public class SignalServer
    {
        private readonly string m_password;
        private readonly uint m_targetId;
        private readonly TcpListener m_listener;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private Target m_target;
        private int m_nextConnectionId;

        /// <summary>
        /// port 0 takes a free port. Without a password the Developer level takes any password.
        /// </summary>
        public SignalServer(int port, string password, uint target_id)
        {
            m_password = password;
            m_targetId = target_id;
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        /// <summary>
        /// The port it listens on.
        /// </summary>
        public int Port => ((IPEndPoint)m_listener.LocalEndpoint).Port;

        public void Start()
        {
            m_target = new Target(() => ClientCount);
            m_listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and drops every client, as a target that is switched off.
        /// </summary>
        public void Stop()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                m_clients.ForEach(c => c.Close());
                m_clients.Clear();
            }
            m_target.Dispose();
        }

        private int ClientCount
        {
            get
            {
                lock (m_clients)
                {
                    return m_clients.Count;
                }
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            bool logged_in = false;
            try
            {
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var reply = new StringBuilder();
                    try
                    {
                        foreach (string data in Handle(line.Split('\t'), ref logged_in))
                            reply.Append('+').Append(data).Append('\n');
                        reply.Append("OK\n");
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
                    {
                        reply.Clear().Append("ERR ").Append(e.Message.Replace('\n', ' ')).Append('\n');
                    }
                    writer.Write(reply.ToString());
                    writer.Flush();
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                client.Close();
                lock (m_clients)
                {
                    m_clients.Remove(client);
                }
            }
        }

        private IEnumerable<string> Handle(string[] fields, ref bool logged_in)
        {
            if (fields[0] == "login")
            {
                if (fields[1] == "Developer" && m_password != null && fields[2] != m_password)
                    throw new ArgumentException(fields[2].Length == 0 ? "password required" : "wrong password");
                logged_in = true;
                return new[] { m_targetId + "\t" + Interlocked.Increment(ref m_nextConnectionId) };
            }
            if (!logged_in)
                throw new ArgumentException("not logged in");

            string[] arguments = fields.Skip(1).ToArray();
            switch (fields[0])
            {
                case "vars":
                    return m_target.GetVariables();
                case "read":
                    return m_target.Read(arguments);
                case "console":
                    return m_target.RunCommand(arguments[0]);
                case "status":
                    return m_target.GetStatus();
                case "flags":
                    return new[] { m_target.GetFlags().ToString() };
                case "events":
                    return m_target.GetEvents();
                case "reset":
                    m_target.ResetEvents(arguments[0] == "faults" ? Target.FAULT : Target.ALARM);
                    return new string[0];
                case "dlconfig":
                    return m_target.GetDataloggerConfig();
                case "dlwrite":
                    m_target.WriteDataloggerConfig(int.Parse(arguments[0]), arguments.Skip(1).ToList());
                    return new string[0];
                case "dlstart":
                case "dlstop":
                    m_target.SetRecording(fields[0] == "dlstart");
                    return new string[0];
                case "dldata":
                    return m_target.GetSamples();
                default:
                    throw new ArgumentException("unknown request " + fields[0]);
            }
        }
    }
}
