/*
 * Defines five named conditions, numbered zero through four by default.
 */
namespace LitJson
{
    enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
