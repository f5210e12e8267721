/*
 * Holds a requested video mode; size and field rate start at zero and AspectRatio stays null until
 * set.
 */
namespace Selroto.Utilities.Image
{
    public class VideoModeRequest
    {
        public VideoModeRequest()
        {
            Width = 0;
            Height = 0;
            FieldRate = 0f;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public float FieldRate { get; set; }
        public float? AspectRatio { get; set; }
    }
}
