namespace Selroto.FenleRio.Interfaces
{
    /// <summary>
    /// Indicates if parser should handle the QueryType is implementing this interface.
    /// </summary>
    public interface IHaveQueryType
    {
        /// <summary>
        /// The query type the parser should handle
        /// </summary>
        QueryType Type { get;}
    }
}
