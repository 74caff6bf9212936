namespace WatchViewApp
{
    /// <summary>
    /// Represents a refresh item for a combo box.
    /// </summary>
    public class RefreshRate
    {
        /// <summary>
        /// Constructs a refresh rate option for display in a combo box.
        /// The sleep value in milliseconds determines the sampling rate.
        /// </summary>
        /// <param name="name">The string that should appear in the combo box.</param>
        /// <param name="sleep">The value in milliseconds.</param>
        public RefreshRate(string name, int sleep)
        {
            // Name is the combo box text and Sleep the delay between samples in milliseconds.
            Name = name;
            Sleep = sleep;
        }

        public string Name { get; }
        public int Sleep { get; }
    }
}
