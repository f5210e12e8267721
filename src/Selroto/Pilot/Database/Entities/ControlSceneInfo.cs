/*
 * COM scene record with an Id and three BSTR strings, matching the first four fields of
 * ConceptVariantSceneInfo in order and type.
 */
namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ControlSceneInfo
    {
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string BackgroundScene;
        [MarshalAs(UnmanagedType.BStr)]
        public string SceneName;
        [MarshalAs(UnmanagedType.BStr)]
        public string TemplateXml;

    }
}
