/*
 * Exposes the root item of a directory tree together with a completion flag.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.Profile.Model;

namespace Selroto.Mse.Directory.Model
{
    public interface IDirectoryModel : ICompletable
    {
        IDirectoryItemModel Root { get; }
    }
}
