/*
 * Playlist record for COM holding an integer identifier, a BSTR description, a saved date and BSTR
 * content, packed in declared order; the debugger shows the first three.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Identifier} {Description} {SavedDate}")]
    public struct Playlist
    {
        public Int32 Identifier;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        public DateTime SavedDate;
        [MarshalAs(UnmanagedType.BStr)]
        public string Content;
    }
}
