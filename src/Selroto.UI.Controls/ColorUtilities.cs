using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Selroto.UI.Controls
{
    /// <summary>
    /// Colour conversions of the colour and gradient pickers.
    /// </summary>
    public static class ColorUtilities
    {
        /// <summary>
        /// Fits a colour to an alpha mode: NoAlphaSupport makes it opaque, SupportNoColor allows
        /// only opaque or fully transparent (any alpha above 0 becomes 255), SupportAlphaChannel
        /// keeps it.
        /// </summary>
        public static Color AdjustColor(Color color, AlphaSupportMode mode)
        {
            switch (mode)
            {
                case AlphaSupportMode.NoAlphaSupport:
                    color.A = 255;
                    break;
                case AlphaSupportMode.SupportNoColor:
                    color.A = color.A > 0 ? (byte)255 : (byte)0;
                    break;
            }
            return color;
        }

        /// <summary>
        /// Fully saturated, full-value colours for every whole hue from 0 to 360, in order; the
        /// hue slider of the colour picker is painted with them.
        /// </summary>
        public static List<Color> GenerateHsvSpectrum()
        {
            var colors = new List<Color>();
            for (var hue = 0; hue <= 360; hue++)
            {
                colors.Add(ConvertHsvToRgb(hue, 1, 1, 1));
            }
            return colors;
        }

        /// <summary>
        /// Converts hue (degrees, 360 is 0), saturation, value and alpha (each 0..1) to a colour.
        /// </summary>
        public static Color ConvertHsvToRgb(double h, double s, double v, double a)
        {
            double r, g, b;
            h = ((h % 360) + 360) % 360;
            var sector = (int)Math.Floor(h / 60);
            var f = h / 60 - sector;
            var p = v * (1 - s);
            var q = v * (1 - s * f);
            var t = v * (1 - s * (1 - f));
            switch (sector)
            {
                case 0: r = v; g = t; b = p; break;
                case 1: r = q; g = v; b = p; break;
                case 2: r = p; g = v; b = t; break;
                case 3: r = p; g = q; b = v; break;
                case 4: r = t; g = p; b = v; break;
                default: r = v; g = p; b = q; break;
            }
            return Color.FromArgb(ToByte(a), ToByte(r), ToByte(g), ToByte(b));
        }

        /// <summary>
        /// Converts RGB to HSV; grays have hue 0.
        /// </summary>
        public static HsvColor ConvertRgbToHsv(byte r, byte g, byte b)
        {
            double rd = r / 255.0, gd = g / 255.0, bd = b / 255.0;
            var max = Math.Max(rd, Math.Max(gd, bd));
            var min = Math.Min(rd, Math.Min(gd, bd));
            var delta = max - min;

            double h = 0;
            if (delta > 0)
            {
                if (max == rd)
                    h = 60 * (((gd - bd) / delta) % 6);
                else if (max == gd)
                    h = 60 * ((bd - rd) / delta + 2);
                else
                    h = 60 * ((rd - gd) / delta + 4);
                if (h < 0)
                    h += 360;
            }
            var s = max > 0 ? delta / max : 0;
            return new HsvColor(h, s, max);
        }

        /// <summary>
        /// Blends two colours channel by channel, alpha included: p = 0 gives
        /// <paramref name="low"/>, p = 1 gives <paramref name="high"/>.
        /// </summary>
        public static Color Mix(Color low, Color high, double p)
        {
            // Two stops at the same offset give 0 / 0; the low colour is taken then.
            p = double.IsNaN(p) ? 0 : Math.Max(0, Math.Min(p, 1));
            return Color.FromArgb(
                (byte)Math.Round(low.A + (high.A - low.A) * p),
                (byte)Math.Round(low.R + (high.R - low.R) * p),
                (byte)Math.Round(low.G + (high.G - low.G) * p),
                (byte)Math.Round(low.B + (high.B - low.B) * p));
        }

        private static byte ToByte(double unit)
        {
            return (byte)Math.Round(Math.Max(0, Math.Min(unit, 1)) * 255);
        }
    }
}
