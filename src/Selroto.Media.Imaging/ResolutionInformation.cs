/*
 * A pair of horizontal and vertical resolution values that can be set only through the
 * constructor.
 */
namespace Selroto.Media.Imaging
{
    public struct ResolutionInformation
    {
        /// <summary>
        /// Calling this() initialises the struct first, which lets the constructor call the
        /// auto-property setters.
        /// </summary>
        public ResolutionInformation(double horizontalResolution, double verticalResolution) : this()
        {
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
        }
        public double HorizontalResolution { get; private set; }
        public double VerticalResolution { get; private set; }
    }
}
