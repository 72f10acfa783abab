/*
 * Copies a managed string into unmanaged memory as UTF-16, hands that pointer to the caller and
 * frees the memory on disposal. The caller's char* stays valid only until Dispose runs.
 */
using System;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace msclr.interop {

    internal class UnmanagedStringHolder : context_node_base, IDisposable {
        private IntPtr _ip;

        /// <summary>
        /// Marshal.StringToHGlobalUni returns IntPtr.Zero for a null string, so in that case
        /// *_to_object becomes a null pointer.
        /// </summary>
        public unsafe UnmanagedStringHolder(char** _to_object, string _from_object) {
            IntPtr _ptr = Marshal.StringToHGlobalUni(_from_object);
            _ip = _ptr;
            *_to_object = (char*)_ip.ToPointer();
        }

        /// <summary>
        /// Skipping IntPtr.Zero covers the null-string case, where nothing was allocated.
        /// </summary>
        private void __delete_string() {
            if (_ip != IntPtr.Zero) {
                Marshal.FreeHGlobal(_ip);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                __delete_string();
            } else {
                __delete_string();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
