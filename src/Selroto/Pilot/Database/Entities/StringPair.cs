using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Two strings read from one row, such as a name and its value.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StringPair
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string First;
        [MarshalAs(UnmanagedType.BStr)]
        public string Second;
    }
}
