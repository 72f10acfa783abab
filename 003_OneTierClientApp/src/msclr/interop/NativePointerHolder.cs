/*
 * Frees a native pointer through ProcessHelpers._free during disposal. Dispose() runs
 * Dispose(true) and suppresses finalization. Dispose(bool) reaches the same free call on either
 * branch, directly or through __free_pointer.
 */
using System;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace msclr.interop {
    /// <summary>
    /// Owns one native buffer and hands it to ProcessHelpers._free when disposed.
    /// </summary>
    internal unsafe class NativePointerHolder : context_node_base, IDisposable {
        private sbyte* _ptr;

        private void __free_pointer() {
            ProcessHelpers._free(_ptr);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                ProcessHelpers._free(_ptr);
            } else {
                __free_pointer();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

}
