/*
 * Pairs a URI with a user name and password as BSTR strings, plus an integer Id, in that declared
 * order for COM.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct HostAuthentication
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Uri;
        [MarshalAs(UnmanagedType.BStr)]
        public string UserName;
        [MarshalAs(UnmanagedType.BStr)]
        public string Password;
        public int Id;
    }
}
