// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommonFramework.Logger;
using WtcpCommunicationLib.Com;

namespace WtcpCommunicationLib.Helpers
{
    /// <summary>
    /// Requests that most tools send: login, console, status tree, variable list and values.
    /// A failure comes back as null or false, never as an exception.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Sends one request and returns its data lines, or null when it failed or was refused.
        /// </summary>
        public static async Task<List<string>> RequestLinesAsync(Communication comm, params string[] fields)
        {
            if (comm == null)
                return null;
            Reply reply = await comm.RequestAsync(fields).ConfigureAwait(false);
            return reply != null && reply.Ok ? reply.Lines : null;
        }

        /// <summary>
        /// Logs in at the given level; the target's id and a new connection id, or null when the
        /// login is refused.
        /// </summary>
        public static async Task<(uint TargetId, uint ConnectionId)?> LoginAsync(Communication comm, WtcpAccessLevel level, string password)
        {
            Reply reply = comm == null ? null : await comm.RequestAsync("login", level.ToString(), password).ConfigureAwait(false);
            if (reply == null)
                return null;
            if (!reply.Ok)
            {
                LogManager.Instance.Write($"Login refused by {comm.IpAddress}:{comm.Port}: {reply.Error}");
                return null;
            }
            string[] ids = reply.Lines[0].Split('\t');
            return (uint.Parse(ids[0]), uint.Parse(ids[1]));
        }

        /// <summary>
        /// Runs one console command on the target and returns its reply text.
        /// </summary>
        public static async Task<string> CommandLineAsync(Communication comm, string line)
        {
            List<string> lines = await RequestLinesAsync(comm, "console", line).ConfigureAwait(false);
            return lines == null ? null : string.Join("\r\n", lines);
        }

        /// <summary>
        /// Fills the monitor with the target's status tree.
        /// </summary>
        public static async Task<bool> GetStatusTreeAsync(Communication comm, WtcpSystemStatusMonitor monitor)
        {
            List<string> lines = await RequestLinesAsync(comm, "status").ConfigureAwait(false);
            if (lines == null)
                return false;
            monitor.Items.Clear();
            foreach (string[] fields in lines.Select(l => l.Split('\t')))
                monitor.Items.Add(new WtcpSystemStatusMonitor.StatusItem(int.Parse(fields[0]), fields[1], fields[2]));
            return true;
        }

        /// <summary>
        /// The target's variables, or null on failure.
        /// </summary>
        public static async Task<List<VariableInfo>> GetVariableListAsync(Communication comm)
        {
            List<string> lines = await RequestLinesAsync(comm, "vars").ConfigureAwait(false);
            return lines?.Select(l => l.Split('\t')).Select(f => new VariableInfo
            {
                PathName = f[0],
                Name = f[1],
                Type = (VariableType)Enum.Parse(typeof(VariableType), f[2]),
                BitSize = int.Parse(f[3])
            }).ToList();
        }

        /// <summary>
        /// Reads the raw values of the named variables ("Path.Name") in one request; null on
        /// failure.
        /// </summary>
        public static async Task<double[]> ReadValuesAsync(Communication comm, IEnumerable<string> names)
        {
            List<string> lines = await RequestLinesAsync(comm, new[] { "read" }.Concat(names).ToArray()).ConfigureAwait(false);
            return lines?.Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
