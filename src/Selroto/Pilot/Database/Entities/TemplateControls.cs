/*
 * Holds template control data as an IBlob together with the date it was modified.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TemplateControls
    {
        public IBlob Controls;
        public DateTime Modified;
    }
}
