/*
 * Converts a managed string to a BSTR, writes its address through the caller's char** and frees it
 * on Dispose, so that native pointer is usable only until disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace msclr
{
    namespace interop
    {
        internal class BstrHolder : context_node_base, IDisposable
        {
            /*
             * Implicitly create a char* pointer, that is managed in the CLI with the lifetime of this object
             * */
            private IntPtr _ip;
            /// <summary>
            /// After construction the caller's pointer aliases _ip, and it dangles once FreeBstr
            /// runs.
            /// </summary>
            public unsafe BstrHolder(char** _to_object, string from)
            {
                IntPtr m = System.Runtime.InteropServices.Marshal.StringToBSTR(from);
                this._ip = m;
                *_to_object = (char*)this._ip.ToPointer();
            }

            private void FreeBstr()
            {
                // Resetting _ip to zero after the free makes a second Dispose skip FreeBSTR.
                if (this._ip != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeBSTR(this._ip);
                    this._ip = System.IntPtr.Zero;
                }
            }
            [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
            protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
            {
                // Both branches free the BSTR, so the disposing flag changes nothing here.
                if (disposing)
                {
                    this.FreeBstr();
                    return;
                }

                this.FreeBstr();
            }

            public void Dispose()
            {
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
            }
        }
    }
}
