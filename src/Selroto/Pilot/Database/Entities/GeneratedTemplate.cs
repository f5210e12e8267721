/*
 * Template record sent to COM with project, scene and naming strings, creation and modification
 * audit fields, and IBlob handles for thumbnail and control data.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GeneratedTemplate
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Project;
        [MarshalAs(UnmanagedType.BStr)]
        public string SceneName;
        [MarshalAs(UnmanagedType.BStr)]
        public string TemplateName;
        public Int32 LiveUpdate;
        public int Id;
        [MarshalAs(UnmanagedType.BStr)]
        public string GUID;
        public DateTime Created;
        [MarshalAs(UnmanagedType.BStr)]
        public string CreatedBy;
        public DateTime Modified;
        [MarshalAs(UnmanagedType.BStr)]
        public string ModifiedBy;
        public int Size;
        /// <summary>
        /// Binary parts are IBlob interface pointers rather than byte arrays, so the native side
        /// reads them through Length and CopyToUnmanagedBuffer.
        /// </summary>
        public IBlob Thumbnail;
        public IBlob Controls;
        [MarshalAs(UnmanagedType.BStr)]
        public string CustomLogic;
        [MarshalAs(UnmanagedType.BStr)]
        public string TemplateXml;
    }
}
