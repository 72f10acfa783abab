/*
 * Base class for the interop holders; its static _Needs_Context flag starts true.
 */
namespace msclr.interop {
    internal class context_node_base {
        public context_node_base() {
        }

        public static bool _Needs_Context = true;
    }

}
