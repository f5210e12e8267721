namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Class that provides the logic for converting a boolean + HandlerStatus value pair into
    ///     a bitmap source, to be used for the status indicator of a Video channel.
    /// </summary>
    public sealed class VideoHandlerStatusToImageSourceConverter : HandlerStatusToImageSourceConverterBase
    {
        public override string ImageGray
        {
            get { return "videoGray.png"; }
        }

        public override string ImageGreen
        {
            get { return "videoGreen.png"; }
        }

        public override string ImageYellow
        {
            get { return "videoOrange.png"; }
        }

        public override string ImageRed
        {
            get { return "videoRed.png"; }
        }
    }
}
