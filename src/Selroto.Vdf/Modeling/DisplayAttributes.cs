namespace Selroto.Vdf.Modeling
{
    /// <summary>
    /// Defines display attributes used to display a particular object.
    /// </summary>
    public sealed class DisplayAttributes
    {
        /// <summary>
        /// Creates a new <see cref="DisplayAttributes"/> instance.
        /// </summary>
        /// <param name="label">A short label string.</param>
        /// <param name="tip">A long tip string, or null if no long tip is available.</param>
        public DisplayAttributes(string label, string tip = null)
        {
            // No checks are made here. Callers such as UpdateAction require a non-empty label
            // themselves.
            Label = label;
            Tip = tip;
        }

        /// <summary>
        /// Gets a short label.
        /// </summary>
        public string Label { get; private set; }

        /// <summary>
        /// Gets a long tip, or null if no long tip is available.
        /// </summary>
        public string Tip { get; private set; }
    }
}
