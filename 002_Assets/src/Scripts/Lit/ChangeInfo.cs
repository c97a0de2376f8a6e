/*
 * Declares an internal five-member enumeration of conditions in the LitJson namespace.
 */
namespace LitJson
{
    internal enum Condition {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
