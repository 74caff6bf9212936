/*
 * Runs WtcpReconnect against local test targets, each built with a password and a target id. The
 * fields record what the callbacks receive, so each test asserts on them after the call.
 */
using System.Threading.Tasks;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Com;
using WtcpWpfLibrary;
using Xunit;

namespace WatchView.Tests
{
    public class ReconnectTests
    {
        private uint m_targetId;
        private uint m_connectionId;
        private string m_title;
        private bool m_closeRequested;

        private WtcpReconnect NewReconnect(string password)
        {
            return new WtcpReconnect
            {
                CloseRequest = () => m_closeRequested = true,
                UpdateTargetAndConnectionIds = (t, c) => { m_targetId = t; m_connectionId = c; },
                UpdateTitleBar = s => { m_title = s; return Task.CompletedTask; },
                GetPassword = () => Task.FromResult(password),
                AccessLevel = WtcpAccessLevel.Developer
            };
        }

        [Fact]
        public async Task FullConnectionProcessLogsInOnlyWithTheRightPassword()
        {
            // The target needs the password secret and reports id 7.
            using (var target = new TestTarget("secret", 7))
            {
                // The wrong password fails both logins, so the id callback never fires and
                // m_targetId keeps its default of 0.
                Assert.False(await NewReconnect("wrong").FullConnectionProcess(target.NewCommunication()));
                Assert.Equal(0u, m_targetId);

                Communication comm = target.NewCommunication();
                Assert.True(await NewReconnect("secret").FullConnectionProcess(comm));
                Assert.True(comm.IsConnected);
                Assert.Equal(7u, m_targetId);
                Assert.NotEqual(0u, m_connectionId);
                Assert.Equal("[127.0.0.1:" + target.Server.Port + "]", m_title);
            }
        }

        [Fact]
        public async Task ReconnectTaskWaitsForTheSameTargetAndClosesForAnother()
        {
            // GetPassword yields null, so only the login without a password is ever tried.
            WtcpReconnect reconnect = NewReconnect(null);
            Communication comm;
            int port;
            using (var first = new TestTarget(null, 5))
            {
                port = first.Server.Port;
                comm = first.NewCommunication();
                Assert.True(await reconnect.FullConnectionProcess(comm));
            }
            // Leaving the using block disposed the first target, so the link is gone from here on.
            uint first_connection = m_connectionId;

            Task<bool> again = reconnect.ReconnectTask(comm, 5, first_connection);
            // After 1.5 s with nothing listening, the one-second retry loop has tried about twice
            // and must still be waiting.
            await Task.Delay(1500);
            Assert.False(again.IsCompleted);
            // A new target with the same id on the same port lets the waiting task log in and
            // return true.
            using (new TestTarget(null, 5, port))
            {
                Assert.True(await again);
                Assert.True(comm.IsConnected);
                Assert.Equal(5u, m_targetId);
            }

            // A different id on that port makes ReconnectTask disconnect, call CloseRequest and
            // return false.
            using (new TestTarget(null, 6, port))
            {
                Assert.False(await reconnect.ReconnectTask(comm, 5, m_connectionId));
                Assert.True(m_closeRequested);
            }
        }
    }
}
