/*
 * COM-visible concept record with sequential layout and one-byte packing, so native callers see
 * the fields in declared order with no padding; strings cross as BSTRs.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Id} {Name}")]
    public struct Concept
    {
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        public bool Used;
        public bool Active;
        [MarshalAs(UnmanagedType.BStr)]
        public string DefaultMaterial;
        [MarshalAs(UnmanagedType.BStr)]
        public string DefaultScene;
        public DateTime AuditDate;
    }
}
