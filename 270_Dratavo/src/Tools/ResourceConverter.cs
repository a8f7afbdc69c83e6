using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Dratavo.Utilities;

namespace Dratavo.Tools
{
    /// <summary>
    /// Aggregate all converters for the resources that should be treated as ETag.
    /// </summary>
    public static class ResourceConverter
    {
        /// <summary>
        /// Lookup is by exact type, so a subclass of Bitmap has no entry.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, byte[]>> ResourcesConverters = new Dictionary<Type, Func<object, byte[]>>
        {
            {typeof (Bitmap), i =>
            {
                // A new converter is created on each call, so no converter instance is shared
                // between callers.
                var c = new ImageConverter();
                return (byte[])c.ConvertTo(i, typeof(byte[]));
            }},
            {typeof (string), i=>Encoding.UTF8.GetBytes((string)i)}
        };

        /// <summary>
        /// Tries to find converter for the specified type.
        /// </summary>
        /// <param name="type">Type which should be converted.</param>
        /// <returns>Converter for specified type or null if converter has not been found.</returns>
        public static Func<object, byte[]> FindConverter(Type type)
        {
            Guard.ArgumentNotNull(type, () => type);

            Func<object, byte[]> result;
            // A missing type yields null rather than an exception. TryGetConverter relies on this.
            return ResourcesConverters.TryGetValue(type, out result) ? result : null;
        }

        /// <summary>
        /// Tries to get converter for the specified type.
        /// </summary>
        /// <param name="type">Type which should be converted.</param>
        /// <param name="converter">Converter for specified type if it has been found; otherwise null.</param>
        /// <returns>true if converter for specified type has been found; otherwise false.</returns>
        public static bool TryGetConverter(Type type, out Func<object, byte[]> converter)
        {
            converter = FindConverter(type);
            return converter != null;
        }
    }
}
