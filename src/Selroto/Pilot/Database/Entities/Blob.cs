using System;
using System.Runtime.InteropServices;

namespace Selroto.Pilot.Database.Entities
{
    /// <summary>
    /// A byte array handed to and from the host.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Blob : IBlob
    {
        private byte[] bytes = new byte[0];

        public int Length
        {
            get { return bytes.Length; }
        }

        public byte[] Bytes
        {
            get { return bytes; }
        }

        /// <summary>
        /// Copies at most size bytes.
        /// </summary>
        public void CopyToUnmanagedBuffer(IntPtr buffer, int size)
        {
            Marshal.Copy(bytes, 0, buffer, Math.Min(size, bytes.Length));
        }

        public void CopyFrom(byte[] source, int size)
        {
            bytes = new byte[size];
            Array.Copy(source, bytes, size);
        }
    }
}
