namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Exposes communication request parameters.
    /// </summary>
    public interface IVizRequest
    {
        /// <summary>
        /// Unique request id
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Request command
        /// </summary>
        string Request { get; set; }

        /// <summary>
        /// Response type
        /// </summary>
        QueryType ResponseType { get; set; }
    }
}
