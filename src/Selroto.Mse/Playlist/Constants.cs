/*
 * Shared string names for concepts and variants.
 */
namespace Selroto.Mse.Playlist
{
    public class Constants
    {
        public const string Concept = "concept";
        public const string Variant = "variant";
    }
}
