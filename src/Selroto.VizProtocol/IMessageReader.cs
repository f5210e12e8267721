/*
 * Abstracts reading one decoded message of type TOutput from a stream asynchronously.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace Selroto.VizProtocol
{
    public interface IMessageReader<TOutput>
    {
        Task<TOutput> ReadFromAsync(Stream stream, CancellationToken cancellationToken);
    }
}
