// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Globalization;
using WtcpCommunicationLib;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// One variable's description and last raw value, and how that value is shown.
    /// </summary>
    public class VariableContainer
    {
        /// <summary>
        /// How an integer is shown. NOT_SET stands for no choice made.
        /// </summary>
        public enum ViewModes
        {
            NOT_SET,
            DECIMAL,
            HEXADECIMAL,
            HEXADECIMAL_PADDED,
            BINARY,
            OCTAL
        }

        public VariableContainer(VariableInfo info)
        {
            Info = info;
        }

        public VariableInfo Info { get; }

        public double? RawValue { get; set; }

        public ViewModes ViewMode { get; set; } = ViewModes.DECIMAL;

        /// <summary>
        /// The .NET numeric format string that floats are shown in.
        /// </summary>
        public string FloatFormat { get; set; } = "G";

        /// <summary>
        /// The last value as text: integers in the view mode, floats in the float format; empty
        /// before the first read.
        /// </summary>
        public string FormatValue()
        {
            if (RawValue == null)
                return string.Empty;
            if (Info.Type == VariableType.Float)
                return RawValue.Value.ToString(FloatFormat, CultureInfo.CurrentCulture);

            long value = (long)RawValue.Value;
            int bits = GetBitWidth(Info.Type);
            long pattern = value & (long)((1UL << bits) - 1);
            switch (ViewMode)
            {
                case ViewModes.HEXADECIMAL:
                    return "0x" + pattern.ToString("X");
                case ViewModes.HEXADECIMAL_PADDED:
                    return "0x" + pattern.ToString("X" + bits / 4);
                case ViewModes.BINARY:
                    return Convert.ToString(pattern, 2);
                case ViewModes.OCTAL:
                    return Convert.ToString(pattern, 8);
                default:
                    return value.ToString(CultureInfo.CurrentCulture);
            }
        }

        private static int GetBitWidth(VariableType type)
        {
            switch (type)
            {
                case VariableType.Int8:
                case VariableType.UInt8:
                    return 8;
                case VariableType.Int16:
                case VariableType.UInt16:
                    return 16;
                default:
                    return 32;
            }
        }
    }
}
