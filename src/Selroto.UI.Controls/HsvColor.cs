namespace Selroto.UI.Controls
{
    /// <summary>
    /// A colour as hue (0..360), saturation (0..1) and value (0..1).
    /// </summary>
    public struct HsvColor
    {
        public HsvColor(double h, double s, double v)
        {
            H = h;
            S = s;
            V = v;
        }

        public double H { get; set; }

        public double S { get; set; }

        public double V { get; set; }
    }
}
