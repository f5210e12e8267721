/*
 * Declares the parameterless handler for concept or variant changes.
 */
namespace Selroto.Mse.Playlist.Model
{
    public delegate void ConceptsOrVariantsChangedEventHandler();
}
