/*
 * Layer values are numbered explicitly; Middle (3) is kept but obsolete as an error, so using it
 * fails to compile.
 */
using System;

namespace Selroto.Mse
{
    public enum VizLayer
    {
        Default = 0,
        Front = 1,
        Main = 2,
        [Obsolete("Use Main instead.", true)]
        Middle = 3,
        Back = 4
    }
}
