/*
 * Carries one configuration entry to COM as four BSTR strings in fixed declared order, packed to
 * one byte, with no numeric fields at all.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Name} {Value} {XSDTYPE} {Description}")]
    public struct ConfigParameter
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        [MarshalAs(UnmanagedType.BStr)]
        public string Value;
        [MarshalAs(UnmanagedType.BStr)]
        public string XSDTYPE;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
    }
}
