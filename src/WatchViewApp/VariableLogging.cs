using System.IO;
using System.Collections.ObjectModel;
using WtcpWpfLibrary;
using Utility;

namespace WatchViewApp
{
    /// <summary>
    /// Writes watched variable values to a tab-separated text file, one header block and one row
    /// per Add call.
    /// </summary>
    public class VariableLogging : ObservableObject
    {
        public VariableLogging() { }

        /// <summary>
        /// Starting a log closes a log still open and always overwrites the file on first write,
        /// since append is turned off here.
        /// </summary>
        public void Start(string filename)
        {
            Close();
            LogFile = filename;
            m_bAppend = false;
            Enabled = true;
        }

        /// <summary>
        /// Resets the time origin, so timestamps in each header block start again from zero.
        /// </summary>
        protected void CreateFileHeader(ObservableCollection<VariableModel> watches)
        {
            //--- Update the start time timestamp
            m_logStartTime = System.Environment.TickCount;

            //--- Write a file header with the current date/time.
            m_logStream.WriteLine(System.DateTime.Now.ToString());

            //--- We now iterate over the variables in the watch list and write the headers
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Time[s]\t");
            // Column order must match the row order written in Add, which iterates the same
            // collections.
            foreach (VariableModel vm in watches)
            {
                foreach(VariableViewWrapper vv in vm.Variables)
                {
                    sb.Append(vv.Name);
                    sb.Append('\t');
                }
            }
            m_logStream.WriteLine(sb.ToString());
        }
        protected void CreateNewFile()
        {
            m_logStream = new System.IO.StreamWriter(m_strLogFile);
        }
        protected void AppendToFile()
        {
            m_logStream = new System.IO.StreamWriter(m_strLogFile, true);
        }
        /// <summary>
        /// Pauses logging; the next Add reopens the same file in append mode and writes a fresh
        /// header.
        /// </summary>
        public void Close()
        {
            if (m_logStream == null)
            {
                return;
            }
            m_logStream.Close();
            m_logStream = null;
            m_bAppend = true;
        }
        /// <summary>
        /// Ends the log session; a later Start is needed before rows are written again.
        /// </summary>
        public void CloseAndFinalize()
        {
            m_bAppend = false; // for next filename
            // Enabled is cleared whether a stream was open or not.
            Enabled = false;
            if (m_logStream == null)
            {
                return;
            }
            m_logStream.Close();
            m_logStream = null;
        }
        public void Add(ObservableCollection<VariableModel> watches)
        {
            // Any Add while disabled or without a file name closes the current log.
            if(!m_bLoggingEnabled || string.IsNullOrWhiteSpace(m_strLogFile))
            {
                CloseAndFinalize();
                return;
            }

            //--- If we have an invalid logging stream, then we don't want to
            //---      create a new stream and header without data.
            if (m_logStream == null)
            {
                // The stream is opened lazily on the first Add, so no empty file with only a
                // header is created.
                if (m_bAppend)
                {
                    AppendToFile();
                }
                else
                {
                    CreateNewFile();
                }
                CreateFileHeader(watches);
            }
            // TickCount is in milliseconds, so 2500 ticks after the header gives 2.5 seconds.
            double currentTime = (System.Environment.TickCount - m_logStartTime) * 0.001;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Formatted with the current culture, which startup fixes to en-US so the decimal
            // point is a period.
            sb.Append(currentTime.ToString());
            sb.Append('\t');
            foreach (VariableModel vm in watches)
            {
                foreach(VariableViewWrapper vo in vm.Variables)
                {
                    sb.Append(vo.Value);
                    sb.Append('\t');
                }
            }
            m_logStream.WriteLine(sb.ToString());
            // Each row reaches the file at once, so none is left in the writer when the program
            // ends with the log still open.
            m_logStream.Flush();
        }

        public bool Enabled
        {
            get => m_bLoggingEnabled;
            protected set => SetProperty(ref m_bLoggingEnabled, value);
        }

        public string LogFile
        {
            get => m_strLogFile;
            protected set => SetProperty(ref m_strLogFile, value);
        }
        protected StreamWriter m_logStream;
        protected bool m_bLoggingEnabled;
        protected int m_logStartTime;
        protected bool m_bAppend;
        protected string m_strLogFile;
    }
}
