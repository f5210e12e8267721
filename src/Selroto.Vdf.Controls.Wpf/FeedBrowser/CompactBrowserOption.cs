namespace Selroto.Vdf.Controls.Wpf.FeedBrowser
{
    /// <summary>
    /// Settings of the compact feed browser of a feed choice field.
    /// </summary>
    public static class CompactBrowserOption
    {
        /// <summary>
        /// The number of warnings shown before the rest are summarised.
        /// </summary>
        public const int Default = 2;
    }
}
