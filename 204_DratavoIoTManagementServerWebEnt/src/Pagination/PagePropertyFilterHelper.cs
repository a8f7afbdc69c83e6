/*
 * Maps a property path on T to the type converter for that property's type, caches the converter
 * per path and uses it to parse a filter's string value.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Pagination
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Reflection;

    public class PagePropertyFilterHelper<T>
    {
        public static object GetValueFromString(string[] path, string value)
        {
            var pathKey = string.Join('#', path);
            if (!knownTypes.TryGetValue(pathKey, out TypeConverter converter))
            {
                var type = typeof(T);

                var i = 0;

                try
                {
                    do
                    {
                        var propertyName = path[i];

                        // Each segment is looked up, ignoring case, among public and non-public
                        // instance properties; a missing segment or an empty path ends in the
                        // FormatException below.
                        type = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase).PropertyType;

                        i++;

                    } while (i < path.Length);

                    converter = TypeDescriptor.GetConverter(type);

                    knownTypes[pathKey] = converter;
                }
                catch (Exception e)
                {
                    throw new FormatException($"Failed to convert string value {value ?? "?"} to the type of the property {pathKey ?? "?"}", e);
                }
            }
            // This call sits outside the try, so parse errors from the converter reach the caller
            // unwrapped.
            return converter.ConvertFromString(value);
        }

        /// <summary>
        /// The field is static in a generic class, so each T gets its own cache.
        /// </summary>
        private static ConcurrentDictionary<string, TypeConverter> knownTypes =
            new ConcurrentDictionary<string, TypeConverter>();
    }
}
