/*
 * IUnknown-based COM interface over a byte buffer, so member order fixes the vtable slots.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;

namespace Selroto.Pilot.Database.Entities
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBlob
    {
        int Length { get; }
        byte[] Bytes { get; }
        void CopyToUnmanagedBuffer(IntPtr buffer, Int32 size);
        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler take the array length from the size argument.
        /// </summary>
        void CopyFrom([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] bytes, Int32 size);
    }
}
