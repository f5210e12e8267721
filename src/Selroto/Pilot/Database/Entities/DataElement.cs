/*
 * Stored data element passed to COM as one packed struct that mixes integers, BSTR strings, nested
 * structs and IBlob interface pointers for binary parts such as thumbnail, stop events and form
 * data. Field order is the native layout, so adding or moving a field shifts every offset that
 * native callers rely on.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Description} {SavedDate} {DataNumber} Template={Template}")]
    public struct DataElement
    {
        public Int32 DataNumber;
        public IBlob Thumbnail;
        public IdentifiedText TemplateIdentifier;
        public Int32 LibraryElement;
        public DateTime SavedDate;
        [MarshalAs(UnmanagedType.BStr)]
        public string Description;
        public Int32 Template;
        public Int32 ConceptIdentifier;
        public Int32 VariantIdentifier;
        public Int32 Status;
        public Int32 CustomStops;
        /// <summary>
        /// Content is an OptionalString, so its HasValue flag separates an absent value from an
        /// empty string.
        /// </summary>
        public OptionalString Content;
        [MarshalAs(UnmanagedType.BStr)]
        public string VizCommands;
        public IBlob StopEvents;
        public IBlob FormData;
        public Int32 StopPoints;
        [MarshalAs(UnmanagedType.BStr)]
        public string CustomCommands;
        public Int32 LiveUpdate;
        [MarshalAs(UnmanagedType.BStr)]
        public string ConceptName;
        [MarshalAs(UnmanagedType.BStr)]
        public string VariantName;
    }
}
