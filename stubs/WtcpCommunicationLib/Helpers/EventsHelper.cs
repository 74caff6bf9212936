// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using WtcpCommunicationLib.Com;

namespace WtcpCommunicationLib.Helpers
{
    /// <summary>
    /// Reads and resets the target's events.
    /// </summary>
    public static class EventsHelper
    {
        /// <summary>
        /// The global event flags: bit 0 a fault is active, bit 1 an alarm, bit 2 a limit; null on
        /// failure.
        /// </summary>
        public static async Task<ushort?> GetGlobalEventFlagsAsync(Communication comm)
        {
            List<string> lines = await CommonHelper.RequestLinesAsync(comm, "flags").ConfigureAwait(false);
            return lines == null ? (ushort?)null : ushort.Parse(lines[0]);
        }

        public static async Task<bool> ResetFaultsAsync(Communication comm)
        {
            return await CommonHelper.RequestLinesAsync(comm, "reset", "faults").ConfigureAwait(false) != null;
        }

        public static async Task<bool> ResetAlarmsAsync(Communication comm)
        {
            return await CommonHelper.RequestLinesAsync(comm, "reset", "alarms").ConfigureAwait(false) != null;
        }

        /// <summary>
        /// The target's event log, oldest first; null on failure.
        /// </summary>
        public static async Task<List<EventLogEntry>> GetEventLogAsync(Communication comm)
        {
            List<string> lines = await CommonHelper.RequestLinesAsync(comm, "events").ConfigureAwait(false);
            return lines?.Select(l => l.Split('\t')).Select(f => new EventLogEntry
            {
                Time = DateTime.Parse(f[0], CultureInfo.InvariantCulture),
                Kind = f[1],
                Text = f[2],
                Active = f[3] == "1"
            }).ToList();
        }
    }

    /// <summary>
    /// One entry of the target's event log.
    /// </summary>
    public class EventLogEntry
    {
        public DateTime Time { get; set; }
        public string Kind { get; set; }
        public string Text { get; set; }
        public bool Active { get; set; }
    }
}
