namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Indicate if VizDetector needs to do fallback
    /// </summary>
    /// <note>vizEngine version 3.6.0 does not really understand the new API's used by FenleRio assembly.</note>
    public interface IVizState
    {
        /// <summary>
        /// Get hold of the vizEngine version
        /// </summary>
        IVizVersion Version { get; set; }

        /// <summary>
        /// Get hold of the vizEngine aspect ratio
        /// </summary>
        double Aspect { get; set; }
    }
}
