/*
 * Bit flags for target kinds: Primary | Fallback gives 0x03, and None is zero.
 */
using System;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
    [Flags]
    internal enum VdcpTargetKinds
    {
        None = 0,
        Primary = 0x01,
        Fallback = 0x02
    }
}
