using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM record for a search provider, given by Id, name, URI, source and an Active flag; the
    /// bool uses default interop marshaling rather than a one-byte field.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Id} {Name} {Uri} {Source} {Active}")]
    public struct SearchProvider
    {
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string Uri;
        [MarshalAs(UnmanagedType.BStr)]
        public string Source;
        public bool Active;
    }
}
