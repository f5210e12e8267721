/*
 * Names a template layer and carries its alternative values as a nested IStringList interface
 * pointer.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TemplateLayer
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Name;
        public IStringList AlternativeValues;
    }
}
