using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A variant category and the output channel it plays on (0 when it has none).
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Category
    {
        public IdentifiedText CategoryIdentity;
        public int ChannelIdentifier;
    }
}
