namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Public methods for the resposne parsers
    /// </summary>
    public interface IVizResponse
    {
        /// <summary>
        /// Response id
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// The request initiated by this response
        /// </summary>
        IVizRequest Request { get; set; }

        /// <summary>
        /// If the response failed
        /// </summary>
        bool Failed { get; set; }

        /// <summary>
        /// Error message that may exist if the reponse failed
        /// </summary>
        string ErrorMessage { get; set; }
    }
}
