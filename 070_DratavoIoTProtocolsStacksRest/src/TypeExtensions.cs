/*
 * Reflection helpers that list a type's interfaces and find every IDictionary<TKey, TValue> it
 * implements, yielding each key and value type pair.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

public static class TypeExtensions
{
    /// <summary>
    ///     Recursively gets <see cref="Type" /> 's interfaces and itself.
    /// </summary>
    /// <param name="type">The type to iterate.</param>
    /// <returns>Return interfaces including inherited interfaces.</returns>
    public static IEnumerable<Type> GetInterfacesAndSelf(this Type type)
    {
        if (type == null)
        {
            throw new ArgumentNullException();
        }

        // A non-interface type is not included itself, only its interfaces; Type.GetInterfaces
        // already includes inherited ones.
        if (!type.IsInterface)
        {
            return type.GetInterfaces();
        }

        return new[] { type }
            .Concat(type.GetInterfaces());
    }

    public static IEnumerable<KeyValuePair<Type, Type>> GetDictionaryKeyValueTypes(this Type type)
    {
        // This is an iterator method, so a null type throws ArgumentNullException only when
        // enumeration starts; for Dictionary<string,int> it yields the pair (string, int).
        foreach (var intType in type.GetInterfacesAndSelf())
        {
            if (intType.IsGenericType
                && intType.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                var args = intType.GetGenericArguments();
                if (args.Length == 2)
                {
                    yield return new KeyValuePair<Type, Type>(key: args[0], value: args[1]);
                }
            }
        }
    }
}
