using System.Diagnostics;

namespace Selroto.UI.Styles
{
    /// <summary>
    /// Trace output of the style library, written through <see cref="Trace"/> under the category
    /// "Selroto.UI".
    /// </summary>
    public static class UITrace
    {
        const string Category = "Selroto.UI";

        public static void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Trace.TraceWarning(format, args);
        }

        /// <summary>
        /// Writes a formatted detail line; only shown by listeners that take plain Trace lines.
        /// </summary>
        public static void WriteFormatLine(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args), Category);
        }
    }
}
