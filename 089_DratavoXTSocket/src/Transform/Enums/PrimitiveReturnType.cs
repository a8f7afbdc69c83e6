/*
 * Primitive value kinds used to describe return types.
 */
namespace Dratavo.XTSocket.Transform.enums;

public enum PrimitiveReturnType
{
    STRING,
    INTEGER,
    LONG,
    BOOLEAN,
    DOUBLE
}
