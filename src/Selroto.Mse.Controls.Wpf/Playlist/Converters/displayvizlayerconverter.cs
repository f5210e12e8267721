using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Selroto.Mse.Playlist.Model.Transformers;
using Selroto.Utilities.Logging;
using Selroto.Utilities.Wpf.Converters.Base;

namespace Selroto.Mse.Controls.Wpf.Playlist.Converters
{
    /// <summary>
    /// Wrap the resolved VizLayer in square brackets if always-override-fields is true on clipdata.animationvizlayer field
    /// If not, return the value as is
    /// </summary>
    public class DisplayVizLayerConverter : MultiValueConverterBase<DisplayVizLayerConverter>
    {
        /// <summary>
        /// EnumWithDefaultValueTransformer (EnumToDescriptionTransformer as fallback)
        /// </summary>
        private readonly EnumWithDefaultValueTransformer enumConverter = new EnumWithDefaultValueTransformer();

        #region Overrides of MultiValueConverterBase<DisplayVizLayerConverter>

        /// <summary>
        /// Convert method
        /// check alwaysOverrideFields and return [VizLayer] if alwaysOverrideFields is true for ClipData.AnimationVizLayer, else VizLayer.ToString()
        /// </summary>
        /// <param name="values">
        /// The values to convert
        /// [0] - VizLayer value.
        /// [1] - bool value indicating if alwaysOverrideFields should be enabled or not.
        /// [2] - Resolved VizLayer value, if bound to a PropertyContainer.
        /// </param>
        /// <returns>VizLayer.ToString() or [VizLayer.ToString()] </returns>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // All three bindings must have resolved before the casts below can succeed.
            if (values.Any(obj => obj == DependencyProperty.UnsetValue))
            {
                AppLog.Error("One of the values in DisplayVizLayerConverter is not set.");
                return "Error.";
            }

            var displayLayer = (VizLayer)values[0];
            var alwaysOverrideFields = (bool)values[1];
            var resolvedVal = (VizLayer)values[2];

            // We always override fields - wrap resolved viz layer name in square brackets.
            if (!alwaysOverrideFields)
            { 
                // When fields are not overridden, the bound layer is shown. When they are, the
                // resolved layer is shown in brackets, e.g. "[Layer]".
                return displayLayer.ToString();
            }
           
            return "[" + resolvedVal + "]";  
        }

        /// <summary>
        /// Reverse conversion
        /// </summary>
        public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object result; 

            // Remove brackets used to indicate resolved VC
            string strValue = value as string;
            if (strValue != null && strValue.Contains("[") && strValue.Contains("]"))
            {
                // This assumes '[' is the first character and keeps the text up to the first ']'.
                // For example, "[Main]" becomes "Main".
                strValue = strValue.Substring(1, strValue.IndexOf("]") - 1);
            }

            // Only the first source is written back, with the transformer's result for the text.
            enumConverter.Transform(typeof (VizLayer), strValue, out result);
            return new[] {result};
        }

        #endregion  Overrides
    }

    /// <summary>
    /// Formats long tooltip text by breaking it into lines at the delimiter.
    /// </summary>
    [ValueConversion(typeof (string), typeof (string))]
    class ToolTipFormatter : ValueConverterBase<ToolTipFormatter>
    {
        /// <summary>
        /// Labels at or below this length are returned unwrapped.
        /// </summary>
        internal const int DefaultMaxLineLength = 200;
        internal const int DefaultMaxLineCount = 20;
        private readonly char delimiter;
        private readonly int maxLineLength;
        private readonly int maxLineCount;

        /// <summary>
        /// C'tor.
        /// </summary>
        public ToolTipFormatter() :
            this('/', DefaultMaxLineLength, DefaultMaxLineCount)
        {
        }

        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="delimiter">The character at which lines may be broken.</param>
        /// <param name="maxLineLength">Truncate output to a maximum number of characters.</param>
        /// <param name="maxLineCount">Truncate output to a maximum number of lines.</param>
        public ToolTipFormatter(char delimiter, int maxLineLength = DefaultMaxLineLength, int maxLineCount = DefaultMaxLineCount)
        {
            this.delimiter = delimiter;
            this.maxLineLength = maxLineLength;
            this.maxLineCount = maxLineCount;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var label = value as string;
            if (label == null)
            {
                return string.Empty;
            }
            if (label.Length <= maxLineLength)
            {
                return label;
            }

            // Wrapping happens only at the delimiter. A part is never split mid-word, only cut
            // when it is longer than a whole line.
            var parts = label.Split(delimiter);
            var sb = new System.Text.StringBuilder();
            int lineLen = 0;
            int numLines = 0;
            foreach (var part in parts)
            {
                // A new line starts only if the current line already has content. This keeps a
                // leading oversized part from producing an empty first line.
                if (part.Length > (maxLineLength - lineLen) && lineLen > 0)
                {
                    // Word does not fit the current line, add CR/LF
                    sb.Append(Environment.NewLine);
                    lineLen = 0;
                    numLines++;
                }
                // The check runs after the line break, so when the limit is reached the output
                // ends with "..." on a new line and the remaining parts are dropped.
                if (numLines == maxLineCount)
                {
                    // Break if the line count exceeds the specified maximum.
                    sb.Append("...");
                    break;
                }
                if (lineLen > 0)
                {
                    // Add delimiter between words
                    sb.Append(delimiter);
                    lineLen++;
                }

                // If word is wider than max line length, truncate it.
                sb.Append(part.Length > maxLineLength ? part.Substring(0, maxLineLength) + "..." : part);
                // The full part length is counted even when the part was truncated. This forces
                // the next part onto a new line.
                lineLen += part.Length;
            }
            return sb.ToString();
        }
    }
}
