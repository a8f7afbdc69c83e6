/*
 * Reflection helpers that find the key and value types of the IDictionary<,> interfaces a type
 * implements or is.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest;
public static class TypeExtensions
{
    public static IEnumerable<Type> GetInterfacesAndSelf(this Type type)
    {
        if (type == null) throw new ArgumentNullException();
        // A non-interface type itself is left out; only interface types include themselves.
        return !type.IsInterface ? type.GetInterfaces() : new[] { type }.Concat(type.GetInterfaces());
    }

    public static IEnumerable<KeyValuePair<Type, Type>> GetDictionaryKeyValueTypes(this Type type)
    {
        foreach (var interfaceType in type.GetInterfacesAndSelf())
        {
            // For example, Dictionary<string,int> yields the single pair (string, int).
            if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IDictionary<,>))
            {
                var typeArguments = interfaceType.GetGenericArguments();
                if (typeArguments.Length == 2)
                {
                    yield return new KeyValuePair<Type, Type>(typeArguments[0], typeArguments[1]);
                }
            }
        }
    }
}
