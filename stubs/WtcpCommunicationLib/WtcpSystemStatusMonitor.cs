// Small working replacement of the maker's communication library, written from WatchView's calls.
using System.Collections.Generic;
using System.Text;

namespace WtcpCommunicationLib
{
    /// <summary>
    /// The target's status tree, as a list of items in tree order, each with its depth.
    /// </summary>
    public class WtcpSystemStatusMonitor
    {
        public List<StatusItem> Items { get; } = new List<StatusItem>();

        /// <summary>
        /// The tree indented by depth, one item a line.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (StatusItem item in Items)
            {
                sb.Append(' ', 2 * item.Level).Append(item.Name);
                if (!string.IsNullOrEmpty(item.Value))
                    sb.Append(": ").Append(item.Value);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public class StatusItem
        {
            public StatusItem(int level, string name, string value)
            {
                Level = level;
                Name = name;
                Value = value;
            }

            public int Level { get; }
            public string Name { get; }
            public string Value { get; }
        }
    }
}
