/*
 * Script record for COM holding a BSTR name, its content and file hash as IBlob buffers, and the
 * creator and modifier names with their dates.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ScriptUnit
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        public IBlob Content;
        public IBlob FileHash;
        [MarshalAs(UnmanagedType.BStr)]
        public string CreatedBy;
        public DateTime CreatedDate;
        [MarshalAs(UnmanagedType.BStr)]
        public string ModifiedBy;
        public DateTime ModifiedDate;
    }
}
