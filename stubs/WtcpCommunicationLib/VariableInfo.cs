// Small working replacement of the maker's communication library, written from WatchView's calls.
using System;

namespace WtcpCommunicationLib
{
    /// <summary>
    /// The types that a target's variables can have.
    /// </summary>
    public enum VariableType
    {
        Int8,
        UInt8,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Float
    }

    /// <summary>
    /// The access levels that a client can log in at.
    /// </summary>
    public enum WtcpAccessLevel
    {
        Operator,
        Service,
        Developer
    }

    /// <summary>
    /// Describes one variable of the target. Serializable, since it is dragged from the variable
    /// tree onto the graph. A nonzero BitSize marks a bit field.
    /// </summary>
    [Serializable]
    public class VariableInfo
    {
        public string PathName { get; set; }
        public string Name { get; set; }
        public VariableType Type { get; set; }
        public int BitSize { get; set; }
    }
}
