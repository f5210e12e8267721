/*
 * Minimal COM record for an output channel, made of an integer Id followed by a BSTR name.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct OutputChannel 
    {
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
    }
}
