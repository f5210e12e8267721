/*
 * Template summary for COM that holds identity and tag as IdentifiedText, an IBlob thumbnail, an
 * integer Used value, the modification date, tags XML and two flags. The debugger shows the
 * identity's identifier and text.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Identity.Identifier} {Identity.Text}")]
    public struct TemplateInfo
    {
        public IdentifiedText Identity;
        public IBlob  Thumbnail;
        public IdentifiedText Tag;
        public int Used;
        public DateTime LastModified;
        [MarshalAs(UnmanagedType.BStr)]
        public string TagsXml;
        public bool IsObjectBased;
        public bool HasUpdateScript;
    }
}
