using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The names of the concept, variant, category, channel and template a data element belongs to.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AdditionalElementInfo
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string ConceptName;
        [MarshalAs(UnmanagedType.BStr)]
        public string VariantName;
        [MarshalAs(UnmanagedType.BStr)]
        public string CategoryName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ChannelName;
        [MarshalAs(UnmanagedType.BStr)]
        public string TemplateName;
    }
}
