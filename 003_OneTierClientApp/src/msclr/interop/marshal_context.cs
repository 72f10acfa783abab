/*
 * Collects holder objects in _clean_up_list and disposes them together when the context itself is
 * disposed.
 */
using System;
using System.Collections.Generic;

namespace msclr.interop {
    internal class marshal_context : IDisposable {
        internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

        public marshal_context() {
        }

        /// <summary>
        /// Walks the list from first added to last and skips entries that are not IDisposable. The
        /// list itself is left unchanged.
        /// </summary>
        private void __clean_up() {
            foreach (object o in _clean_up_list) {
                IDisposable pObject = o as IDisposable;
                if (pObject != null) {
                    pObject.Dispose();
                }
            }
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                __clean_up();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class ReferenceScope {
            public ReferenceScope() {
            }
        }

        public class ValueScope {
            public ValueScope() {
            }
        }
    }

}
