/*
 * Describes a clip by name, format, size, path and duration, all as strings, and a list exposing
 * clips observably.
 */
using System.Collections.ObjectModel;

namespace Selroto.Mse.Handler.Clip
{
    public interface IClipInfo
    {
        string ClipName { get; }
        string Format { get; }
        string Size { get; }
        string Path { get; }
        string Duration { get; }
    }

    public interface IClipList
    {
        ObservableCollection<IClipInfo> Clips { get; }
    }
}
