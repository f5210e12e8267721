/*
 * Pairs a BSTR table name with an integer count for COM callers.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TableInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        public int Count;
    }
}
