namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Class that provides the logic for converting a boolean + HandlerStatus value pair into
    ///     a bitmap source used for the status indicator of a MVCP channel.
    /// </summary>
    public sealed class MvcpHandlerStatusToImageSourceConverter : HandlerStatusToImageSourceConverterBase
    {
        /// <summary>
        /// Both Caching and Connecting map to this orange image through ImageYellow.
        /// </summary>
        public override string ImageGray
        {
            get { return "MVCPGray.png"; }
        }
        public override string ImageGreen
        {
            get { return "MVCPGreen.png"; }
        }
        public override string ImageYellow
        {
            // The base class uses this for the Caching and Connecting states.
            get { return "MVCPOrange.png"; }
        }

        public override string ImageRed
        {
            get { return "MVCPRed.png"; }
        }
    }
}
