/*
 * Describes a jump target that is an absolute number, an F-numbered position or a named one, and
 * ToString gives its text form.
 */
using System.Globalization;

namespace Selroto.Utilities.Image
{
    public class JumpPosition
    {
        /// <summary>
        /// A single static instance handed out by DefaultPreview, so changes to its properties are
        /// seen by every caller.
        /// </summary>
        private static readonly JumpPosition DefaultPreviewValue = new JumpPosition() { JumpType = JumpType.Named, NamedPosition = "DEFAULT", AbsolutePosition = -1, FPosition = -1 };

        public static JumpPosition DefaultPreview { get { return DefaultPreviewValue; } }

        public JumpType JumpType { get; set; }

        public int FPosition { get; set; }

        private string namedPosition = string.Empty;
        public string NamedPosition 
        {
            get { return namedPosition; }
            // All leading '$' characters are dropped and null becomes empty, so "$$A" stores "A",
            // and ToString adds back one '$'.
            set { namedPosition = !string.IsNullOrEmpty(value) ? value.TrimStart('$') : string.Empty; } 
        }

        public float AbsolutePosition { get; set; }

        public override string ToString()
        {
            switch (JumpType)
            {
                case JumpType.Absolute:
                    // Uses six decimals in the invariant culture, e.g. 1.5 gives "1.500000".
                    return string.Format(CultureInfo.InvariantCulture, "{0:F6}", AbsolutePosition);
                case JumpType.FJump:
                    return "F" + FPosition;
                case JumpType.Named:
                    return !string.IsNullOrEmpty(NamedPosition) ? "$" + NamedPosition : string.Empty;
            }
            return "UnknownPosition";
        }
    }
}
