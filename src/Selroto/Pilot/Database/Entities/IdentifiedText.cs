using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A database id with its display text (a name).
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IdentifiedText
    {
        public int Identifier;
        [MarshalAs(UnmanagedType.BStr)]
        public string Text;
    }
}
