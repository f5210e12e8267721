/*
 * Three readiness states, with Unknown as the default value.
 */
namespace Selroto.Mse.Playlist
{
    public enum ExtObjAir
    {
        Unknown,
        Ready,
        NotReady
    }
}
