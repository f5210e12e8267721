namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// Supported VizEngine capture formats
    /// </summary>
    public enum CaptureFormat 
    {
        /// <summary>
        /// Raw image
        /// </summary>
        Raw, 
        /// <summary>
        /// Picture of PNG type
        /// </summary>
        Png, 
        /// <summary>
        /// Picture of run length encoding type
        /// </summary>
        Rle, 
    }
}
