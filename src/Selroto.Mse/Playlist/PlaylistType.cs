/*
 * Lists the playlist kinds; None is first, so an unset value means no type.
 */
using Selroto.Mse.MseClient.Common;
using Selroto.Mse.MseClient.XmlBindings.Transformers;

namespace Selroto.Mse.Playlist
{
    public enum PlaylistType
    {
        None,
        Show,
        Pilot,
        Mos,
        MasterTemplate,
        TemplateInstance,
        Carousel,
        Ncs,
        OnAirUnscheduled
    }
}
