namespace Selroto.FenleRio.Image
{
    /// <summary>
    /// An icon as the engine sends it: Width by Height pixels of three RGB bytes each, rows in
    /// order.
    /// </summary>
    public class VizRawIcon
    {
        public VizRawIcon(int width, int height)
        {
            Width = width;
            Height = height;
            // Three bytes per pixel; e.g. 64 by 48 gives 9216 bytes, filled by the icon parser.
            Data = new byte[width * height * 3];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte[] Data { get; private set; }
    }
}
