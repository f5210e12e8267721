/*
 * COM record for a tag, holding a string Id, a BSTR Name, a templates count and the date it was
 * last updated.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Tag
    {
        public string Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        public int TemplatesCount;
        public DateTime UpdatedDate;
    }
}
