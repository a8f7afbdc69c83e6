/*
 * Reflection helpers that report whether a type is a nullable enum, and whether an enum, or the
 * enum inside a nullable, carries FlagsAttribute.
 */
using System.Reflection;

namespace Dratavo.ExpressionFilters.Core;

public static class TypeExtensions
{
    public static bool IsNullableEnum(this Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }
        var underlyingType = Nullable.GetUnderlyingType(type);
        return underlyingType != null && underlyingType.IsEnum;
    }

    public static bool IsFlags(this Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException(nameof(type));
        }

        if (type.IsEnum)
        {
            return type.GetCustomAttributes<FlagsAttribute>().Any();
        }

        // A nullable enum is unwrapped to its enum; any other type is checked as it stands.
        if (type.IsNullableEnum())
        {
            type = Nullable.GetUnderlyingType(type)!;
        }
        return type != null && type.GetCustomAttributes<FlagsAttribute>().Any();
    }
}
