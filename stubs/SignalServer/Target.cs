// Stand-in for the controller (the target) that WatchView connects to: a plain simulation, not a
// rebuild of any controller.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using WtcpCommunicationLib;

namespace SignalServer
{
    /// <summary>
    /// The simulated controller: variables computed from the time since start and from settable
    /// parameters, an event log, a console and a datalogger. Every member is thread-safe.
    /// </summary>
    public class Target : IDisposable
    {
        public const string FAULT = "fault";
        public const string ALARM = "alarm";
        public const string LIMIT = "limit";

        private const int MAX_EVENTS = 1000;
        private const int MAX_SAMPLES = 10000;

        private readonly object m_lock = new object();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private readonly Func<int> m_clientCount;
        private readonly List<Variable> m_variables;
        private readonly List<Event> m_events = new List<Event>();
        private readonly Timer m_timer;

        private double m_setpoint = 1000;
        private double m_speedLimit = 1500;
        private int m_inputs;

        private List<Variable> m_channels = new List<Variable>();
        private int m_period = 100;
        private bool m_bRecording;
        private long m_nextSampleMs;
        private readonly Queue<string> m_samples = new Queue<string>();

        public Target(Func<int> client_count)
        {
            m_clientCount = client_count;
            m_variables = new List<Variable>
            {
                new Variable("System", "Uptime", VariableType.UInt32, 0, () => (uint)m_clock.ElapsedMilliseconds),
                new Variable("Motor", "Speed", VariableType.Float, 0, GetSpeed),
                new Variable("Motor", "Setpoint", VariableType.Float, 0, () => m_setpoint, v => m_setpoint = v),
                new Variable("Motor", "SpeedLimit", VariableType.Float, 0, () => m_speedLimit, v => m_speedLimit = v),
                new Variable("IO", "Inputs", VariableType.UInt16, 0, () => GetInputs(), v => m_inputs = (ushort)v),
                new Variable("IO", "Input0", VariableType.UInt16, 1, () => GetInputs() & 1),
                new Variable("", "Counter", VariableType.Int32, 0, () => m_clock.ElapsedMilliseconds / 100 % 200 - 100)
            };
            m_timer = new Timer(Tick, null, 10, 10);
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }

        /// <summary>
        /// The speed swings by 50 around the setpoint every 5 s.
        /// </summary>
        private double GetSpeed()
        {
            return (float)(m_setpoint + 50 * Math.Sin(m_clock.Elapsed.TotalSeconds * 2 * Math.PI / 5));
        }

        /// <summary>
        /// The low four bits count seconds; the others are as last set.
        /// </summary>
        private int GetInputs()
        {
            return (m_inputs & 0xFFF0) | (int)(m_clock.Elapsed.TotalSeconds % 16);
        }

        public IEnumerable<string> GetVariables()
        {
            return m_variables.Select(v => string.Join("\t", v.PathName, v.Name, v.Type, v.BitSize));
        }

        /// <summary>
        /// The values of the named variables, in the order asked.
        /// </summary>
        public IEnumerable<string> Read(IEnumerable<string> names)
        {
            lock (m_lock)
            {
                return names.Select(n => Format(Find(n).Read())).ToList();
            }
        }

        public ushort GetFlags()
        {
            lock (m_lock)
            {
                return (ushort)((IsActive(FAULT) ? 1 : 0) | (IsActive(ALARM) ? 2 : 0) | (IsActive(LIMIT) ? 4 : 0));
            }
        }

        public IEnumerable<string> GetEvents()
        {
            lock (m_lock)
            {
                return m_events.Select(e => string.Join("\t", e.Time.ToString("o", CultureInfo.InvariantCulture), e.Kind, e.Text, e.Active ? 1 : 0)).ToList();
            }
        }

        /// <summary>
        /// Clears the active events of one kind (fault or alarm).
        /// </summary>
        public void ResetEvents(string kind)
        {
            lock (m_lock)
            {
                foreach (Event e in m_events)
                {
                    if (e.Kind == kind)
                        e.Active = false;
                }
            }
        }

        /// <summary>
        /// Runs one console line; the reply's last line is CONSOLE_CMD_COMPLETED.
        /// </summary>
        public IEnumerable<string> RunCommand(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            var reply = new List<string>();
            lock (m_lock)
            {
                switch (words.Length == 0 ? "" : words[0].ToLowerInvariant())
                {
                    case "help":
                        reply.Add("help: this list");
                        reply.Add("get <variable>: show a variable");
                        reply.Add("set <variable> <value>: set a parameter (" + string.Join(", ", m_variables.Where(v => v.Write != null).Select(v => v.FullName)) + ")");
                        reply.Add("fault <text>: raise a fault");
                        reply.Add("alarm <text>: raise an alarm");
                        break;
                    case "get":
                        reply.Add(RunVariableCommand(rest, null));
                        break;
                    case "set":
                        string[] parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        reply.Add(parts.Length == 2 ? RunVariableCommand(parts[0], parts[1]) : "Usage: set <variable> <value>");
                        break;
                    case FAULT:
                    case ALARM:
                        if (rest.Length == 0)
                        {
                            reply.Add("Usage: " + words[0] + " <text>");
                            break;
                        }
                        AddEvent(words[0].ToLowerInvariant(), rest);
                        reply.Add("Raised " + words[0].ToLowerInvariant() + ": " + rest);
                        break;
                    default:
                        reply.Add("Error: unknown command '" + line.Trim() + "'. Type help for the list of commands.");
                        break;
                }
            }
            reply.Add("CONSOLE_CMD_COMPLETED");
            return reply;
        }

        private string RunVariableCommand(string name, string value)
        {
            Variable variable = m_variables.FirstOrDefault(v => string.Equals(v.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (variable == null)
                return "Error: unknown variable '" + name + "'";
            if (value != null)
            {
                if (variable.Write == null)
                    return "Error: " + variable.FullName + " is read-only";
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    return "Error: '" + value + "' is not a number";
                variable.Write(number);
            }
            return variable.FullName + " = " + Format(variable.Read());
        }

        /// <summary>
        /// The status tree, one "level, name, value" line an item.
        /// </summary>
        public IEnumerable<string> GetStatus()
        {
            lock (m_lock)
            {
                return new[]
                {
                    "0\tSystem\t",
                    "1\tUptime\t" + (m_clock.ElapsedMilliseconds / 1000.0).ToString("F1", CultureInfo.InvariantCulture) + " s",
                    "1\tConnected clients\t" + m_clientCount(),
                    "1\tVariables\t" + m_variables.Count,
                    "0\tEvents\t",
                    "1\tActive faults\t" + m_events.Count(e => e.Active && e.Kind == FAULT),
                    "1\tActive alarms\t" + m_events.Count(e => e.Active && e.Kind == ALARM),
                    "1\tActive limits\t" + m_events.Count(e => e.Active && e.Kind == LIMIT),
                    "0\tDatalogger\t",
                    "1\tState\t" + (m_bRecording ? "Running" : "Stopped"),
                    "1\tChannels\t" + m_channels.Count,
                    "1\tSamples\t" + m_samples.Count
                };
            }
        }

        public IEnumerable<string> GetDataloggerConfig()
        {
            lock (m_lock)
            {
                return new[]
                {
                    (m_bRecording ? "1" : "0") + "\t" + m_period + "\t" + m_samples.Count,
                    string.Join("\t", m_channels.Select(c => c.FullName))
                };
            }
        }

        /// <summary>
        /// Sets the channels and the sample period (ms), and empties the buffer.
        /// </summary>
        public void WriteDataloggerConfig(int period, List<string> channels)
        {
            lock (m_lock)
            {
                if (m_bRecording)
                    throw new ArgumentException("stop the datalogger before writing its settings");
                if (period < 1)
                    throw new ArgumentException("the sample period must be at least 1 ms");
                m_channels = channels.Select(Find).ToList();
                m_period = period;
                m_samples.Clear();
            }
        }

        /// <summary>
        /// Starting empties the buffer and takes the first sample at once.
        /// </summary>
        public void SetRecording(bool on)
        {
            lock (m_lock)
            {
                if (on && !m_bRecording)
                {
                    m_samples.Clear();
                    m_nextSampleMs = m_clock.ElapsedMilliseconds;
                }
                m_bRecording = on;
            }
        }

        public IEnumerable<string> GetSamples()
        {
            lock (m_lock)
            {
                return m_samples.ToList();
            }
        }

        /// <summary>
        /// Keeps the limit event in step with the speed and takes the datalogger's samples.
        /// </summary>
        private void Tick(object state)
        {
            lock (m_lock)
            {
                bool above = GetSpeed() > m_speedLimit;
                if (above && !IsActive(LIMIT))
                    AddEvent(LIMIT, "Motor speed above the speed limit");
                else if (!above)
                    ResetEvents(LIMIT);

                while (m_bRecording && m_clock.ElapsedMilliseconds >= m_nextSampleMs)
                {
                    m_samples.Enqueue(string.Join("\t", m_channels.Select(c => Format(c.Read()))));
                    if (m_samples.Count > MAX_SAMPLES)
                        m_samples.Dequeue();
                    m_nextSampleMs += m_period;
                }
            }
        }

        private void AddEvent(string kind, string text)
        {
            m_events.Add(new Event { Time = DateTime.Now, Kind = kind, Text = text, Active = true });
            if (m_events.Count > MAX_EVENTS)
                m_events.RemoveAt(0);
        }

        private bool IsActive(string kind)
        {
            return m_events.Any(e => e.Active && e.Kind == kind);
        }

        private Variable Find(string name)
        {
            return m_variables.FirstOrDefault(v => v.FullName == name) ?? throw new ArgumentException("unknown variable " + name);
        }

        private static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        private class Variable
        {
            public Variable(string path_name, string name, VariableType type, int bit_size, Func<double> read, Action<double> write = null)
            {
                PathName = path_name;
                Name = name;
                Type = type;
                BitSize = bit_size;
                Read = read;
                Write = write;
            }

            public string PathName { get; }
            public string Name { get; }
            public VariableType Type { get; }
            public int BitSize { get; }
            public Func<double> Read { get; }
            public Action<double> Write { get; }
            public string FullName => PathName.Length == 0 ? Name : PathName + "." + Name;
        }

        private class Event
        {
            public DateTime Time;
            public string Kind;
            public string Text;
            public bool Active;
        }
    }
}
