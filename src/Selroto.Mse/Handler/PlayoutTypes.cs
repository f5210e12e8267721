/*
 * Names the playout kinds; Carousel, being first, is the default value.
 */
using Selroto.Mse.MseClient.Common;

namespace Selroto.Mse.Handler
{
    public enum PlayoutTypes
    {
        Carousel,
        TimeMatch,
        TimeTrigger,
        Relative,
        Normal,
        Scheduled
    }
}
