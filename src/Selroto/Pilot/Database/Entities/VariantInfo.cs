/*
 * Variant record for COM keyed by an IdentifiedText identity and tied by Id to a template and a
 * concept. It also carries scene, material, external reference, stop point, custom command and
 * category data in packed declared order.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1), DebuggerDisplay("{Identity.Identifier} {Identity.Text}")]
    public struct VariantInfo
    {
        public IdentifiedText Identity;
        public int Used;
        public int TemplateId;
        public int ConceptId;
        [MarshalAs(UnmanagedType.BStr)]
        public string SceneName;
        [MarshalAs(UnmanagedType.BStr)]
        public string ScenePath;
        [MarshalAs(UnmanagedType.BStr)]
        public string Material;
        /// <summary>
        /// ExternalId is declared Int32 while the nearby ids use int; both name the same 32-bit
        /// type, so the layout does not change.
        /// </summary>
        public Int32 ExternalId;
        [MarshalAs(UnmanagedType.BStr)]
        public string ExternalName;
        public int StopPoints;
        [MarshalAs(UnmanagedType.BStr)]
        public string CustomCommands;
        public int CustomId;
        public int CategoryId;
        [MarshalAs(UnmanagedType.BStr)]
        public string ConceptName;
    }
}
