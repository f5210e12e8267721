using System;

namespace Selroto.Media.Imaging
{
    /// <summary>
    /// Represents a utility class used to convert
    /// color formats.
    /// </summary>
    public static class ColorConversion
    {
        /// <summary>
        /// Converts a color in the CMYK format to RGB format.
        /// </summary>
        /// <param name="c">The cyan component.</param>
        /// <param name="m">The magenta component.</param>
        /// <param name="y">The yellow component.</param>
        /// <param name="k">The key component.</param>
        /// <returns>A byte array containing the converted
        /// red, green and blue color components.</returns>
        public static byte[] CmykToRgb(double c, double m, double y, double k)
        {            
            // Components are expected in 0 to 1. Convert.ToInt32 rounds to nearest with ties to
            // even, so c=0.2, k=0.5 gives 0.8*0.5*255 = 102.
            int r = Convert.ToInt32((1.0 - c) * (1.0 - k) * 255);
            int g = Convert.ToInt32((1.0 - m) * (1.0 - k) * 255);
            int b = Convert.ToInt32((1.0 - y) * (1.0 - k) * 255);
            return new byte[]{(byte)r, (byte)g, (byte)b};
        }        
    }
}
