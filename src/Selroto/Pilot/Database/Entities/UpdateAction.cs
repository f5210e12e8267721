/*
 * One COM update step, made of a BSTR command and an Int32 timeout in that order.
 */
using System;

namespace Selroto.Pilot.Database.Entities
{
    using System.Runtime.InteropServices;

    [ComVisible(true), StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct UpdateAction
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string Command;
        public Int32 Timeout;
    }
}
