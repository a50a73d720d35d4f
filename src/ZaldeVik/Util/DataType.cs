/*
 * Enum naming five value kinds: int, float, string, bool, object.
 */
namespace ZaldeVik.Util {
    public enum DataType {
        Int,
        Float,
        String,
        Bool,
        Object
    }
}
