using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public static class DatabaseCollectionHelper
    {
        /// <summary>
        /// Serializes and returns the collection for storing in databases.
        /// </summary>
        /// <typeparam name="T">The collection item type</typeparam>
        /// <param name="value">Collection instance. Collection should support Serialization.</param>
        /// <returns>Serialized sring that can be stored inside a database.</returns>
        public static string WriteCollectionToString<T>(ICollection<T> value)
        {
            // Null and empty collections both become null, so reading back yields an empty list
            // either way.
            if (value == null || value.Count <= 0)
                return null;

            return JsonSerializer.Serialize(value);
        }

        /// <summary>
        /// Deserializes and returns the collection from database string.
        /// </summary>
        /// <typeparam name="TValue">The collection item type</typeparam>
        /// <param name="value">Serialized sring coming from a database.</param>
        /// <returns>A deserialized instance of the collection. This will never be null.</returns>
        public static List<TValue> ReadCollectionFromString<TValue>(string value)
        {
            // Null, empty and whitespace strings give an empty list; malformed JSON throws from
            // the serializer.
            if (string.IsNullOrWhiteSpace(value))
                return new List<TValue>();

            return JsonSerializer.Deserialize<List<TValue>>(value);
        }
    }
}
