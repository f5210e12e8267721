/*
 * Computes a weighted luminance and unpacks an int into a WPF Color.
 */
using System;
using System.Text;
using System.Windows.Media;

namespace Selroto.Utilities.General
{
    public static class ColorUtilities
    {
        public static float Luminance(float r, float g, float b)
        {
            return 0.2126f * r + 0.7152f * g + 0.0722f * b;
        }

        public static Color FromInt32(int rgba)
        {
            // On a little-endian machine bytes[3] is the high byte, so 0x11223344 gives r 0x11, g
            // 0x22, b 0x33, a 0x44.
            var bytes = BitConverter.GetBytes(rgba);
            var r = bytes[3];
            var g = bytes[2];
            var b = bytes[1];
            var a = bytes[0];
            return Color.FromArgb(a, r, g, b);
        }
    }
}
