/*
 * Links a template Id to a concept Id and adds a scene path, a default background, an integer Used
 * value and an IBlob thumbnail, packed for COM.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TemplateConceptInfo
    {
        public int TemplateId;
        public int ConceptId;
        [MarshalAs(UnmanagedType.BStr)]
        public string ScenePath;
        [MarshalAs(UnmanagedType.BStr)]
        public string DefaultBackground;
        public Int32 Used;
        public IBlob Thumbnail;
    }
}
