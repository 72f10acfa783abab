/*
 * Defines _safe_true as a non-null string and _safe_false as null, so the two differ by nullness.
 */
namespace msclr {
    internal struct _detail_class {
        public struct dummy_struct {
            public static readonly string dummy_string = "";
        }

        public static string _safe_true = dummy_struct.dummy_string;
        public static string _safe_false = null;
    }

}
