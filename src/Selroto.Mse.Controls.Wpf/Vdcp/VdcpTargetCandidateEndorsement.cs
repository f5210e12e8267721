/*
 * Combinable flags for a VDCP target candidate, each on its own bit, so for example
 * OpenInForeground | Current equals 0x24.
 */
using System;

namespace Selroto.Mse.Controls.Wpf.Vdcp
{
    [Flags]
    public enum VdcpTargetCandidateEndorsement
    {
        None = 0,
        ReservedActiveInProfile = 0x1,
        OpenInBackground = 0x2,
        OpenInForeground = 0x4,
        Historical = 0x8,
        Prime = 0x10,
        Current = 0x20,
        Preview = 0x40
    }
}
