/*
 * Bundles script code, an update URI and an integer run mode with a nested IUpdateActionList of
 * UpdateAction steps for COM.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UpdateInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ScriptCode;
        [MarshalAs(UnmanagedType.BStr)]
        public string UpdateUri;
        public int RunMode;
        public IUpdateActionList Actions;
    }
}
