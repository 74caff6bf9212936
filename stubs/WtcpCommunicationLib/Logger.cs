// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;
using System.IO;

namespace CommonFramework.Logger
{
    /// <summary>
    /// Writes the library's connection events to one log file, a timestamped line each.
    /// </summary>
    public class LogManager
    {
        private readonly object m_lock = new object();

        private LogManager()
        {
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WtcpCommunicationLib", "Communication.log");
        }

        public static LogManager Instance { get; } = new LogManager();

        /// <summary>
        /// The full path of the log file.
        /// </summary>
        public string FileName { get; }

        public void Write(string message)
        {
            lock (m_lock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.AppendAllText(FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
