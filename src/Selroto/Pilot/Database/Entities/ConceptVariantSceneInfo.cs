/*
 * Flat COM row that joins a scene with its concept, variant and layer names and values. Declared
 * field order and one-byte packing define the unmanaged layout.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ConceptVariantSceneInfo
    {
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string BackgroundScene;
        [MarshalAs(UnmanagedType.BStr)]
        public string SceneName;
        [MarshalAs(UnmanagedType.BStr)]
        public string TemplateXml;
        [MarshalAs(UnmanagedType.BStr)]
        public string ConceptName;
        /// <summary>
        /// The concept and variant values are 64-bit while Id is 32-bit, so native code must read
        /// these two as eight-byte fields.
        /// </summary>
        public Int64 ConceptValue;
        [MarshalAs(UnmanagedType.BStr)]
        public string VariantName;
        public Int64 VariantValue;
        [MarshalAs(UnmanagedType.BStr)]
        public string LayerName;
        [MarshalAs(UnmanagedType.BStr)]
        public string LayerValue;
    }
}
