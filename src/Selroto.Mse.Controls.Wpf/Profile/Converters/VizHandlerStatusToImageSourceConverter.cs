namespace Selroto.Mse.Controls.Wpf.Profile.Converters
{
    /// <summary>
    ///     Class that provides the logic for converting a boolean + HandlerStatus value pair into
    ///     a bitmap source, to be used for the status indicator of a Viz channel.
    /// </summary>
    public sealed class VizHandlerStatusToImageSourceConverter : HandlerStatusToImageSourceConverterBase
    {
        public override string ImageGray
        {
            get { return "vizGray.bmp"; }
        }

        public override string ImageGreen
        {
            get { return "vizGreen.bmp"; }
        }

        public override string ImageYellow
        {
            get { return "vizOrange.bmp"; }
        }
        
        public override string ImageRed
        {
            get { return "vizRed.bmp"; }
        }
    }
}
