using System.Diagnostics;

namespace Selroto.Utilities.General
{
    /// <summary>
    /// A timer with high resolution (millisecond-level).
    /// </summary>
    public class HighResolutionTimer : Stopwatch
    {
        public HighResolutionTimer()
        {
            // Starts timing at construction, so elapsed time counts from creation rather than from
            // a later Start call.
            Start();
        }

        /// <summary>
        /// Get the elapsed time as a string. 
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}ms", ElapsedMilliseconds);
        }
    }
}
