namespace Selroto.Media.Imaging.Photoshop
{
    /// <summary>
    /// Specifies a color mapping mode.
    /// </summary>
    public enum ColorMode : ushort
    {
        Bitmap = 0,
        Grayscale = 1,
        Indexed = 2,
        Rgb = 3,
        Cmyk = 4,
        /// <summary>
        /// Members are the 16-bit mode codes from the header, and 5 and 6 have no name here.
        /// </summary>
        Multichannel = 7,
        Duotone = 8,
        Lab = 9
    }
}
