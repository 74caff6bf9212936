/*
 * Starts a SignalServer on loopback, builds Communication objects aimed at its port, and logs one
 * in through WtcpReconnect as the app does; Dispose stops the server.
 */
using System;
using System.Threading.Tasks;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Com;
using WtcpWpfLibrary;
using Xunit;

namespace WatchView.Tests
{
    /// <summary>
    /// A SignalServer of the test's own on a free loopback port.
    /// </summary>
    internal sealed class TestTarget : IDisposable
    {
        public TestTarget(string password = null, uint target_id = 1, int port = 0)
        {
            Server = new SignalServer.SignalServer(port, password, target_id);
            Server.Start();
        }

        public SignalServer.SignalServer Server { get; }

        public Communication NewCommunication()
        {
            // Uses Server.Port rather than the constructor's port argument.
            return new Communication("127.0.0.1", (ushort)Server.Port);
        }

        /// <summary>
        /// A CommHelper connected and logged in the way WatchView does it.
        /// </summary>
        public async Task<CommHelper> ConnectAsync()
        {
            var comm_helper = new CommHelper { Comm = NewCommunication() };
            var reconnect = new WtcpReconnect
            {
                AccessLevel = WtcpAccessLevel.Developer,
                UpdateTargetAndConnectionIds = (t, c) => { comm_helper.TargetId = t; comm_helper.ConnectionId = c; }
            };
            // With no GetPassword set, only the empty password is tried, so a password-protected
            // target fails this assert unless it accepts an empty one.
            Assert.True(await reconnect.FullConnectionProcess(comm_helper.Comm));
            return comm_helper;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
