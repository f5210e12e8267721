/*
 * Pairs a HasValue flag with a BSTR, letting COM callers pass a string that is absent.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OptionalString
    {
        public bool HasValue;
        [MarshalAs(UnmanagedType.BStr)]
        public string Value;

    }
}
