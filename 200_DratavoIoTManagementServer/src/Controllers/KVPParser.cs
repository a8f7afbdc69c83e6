using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Controllers
{
    /// <summary>
    /// Parser for key=value pair strings.
    /// </summary>
    class KVPParser
    {
        /// <summary>
        /// Keys match regardless of case, so "Field1" and "field1" share one entry.
        /// </summary>
        Dictionary<string, string> lookup = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parses a string formated in the following manner -
        /// to extract key=value pairs. 
        /// This class provides support for accessing those
        /// values by key name.
        /// field1=value1&field2=value2&field3=value3&field4=value3&field5=value5
        /// </summary>
        /// <param name="payload">The key=value pair string to parse.</param>
        public KVPParser(string payload)
        {
            var parts = payload.Split('&');
            foreach (var part in parts)
            {
                // Only the first two pieces count; in "a=b=c" the value is "b" and the rest is
                // dropped.
                var keyValue = part.Split('=');
                // Fragments without '=' are skipped, including the empty pieces left by "&&" or a
                // trailing '&'.
                if (keyValue.Length < 2)
                {
                    continue;
                }
                // A repeated key keeps its last value, so "a=1&a=2" gives "2".
                lookup[keyValue[0]] = keyValue[1];
            }
        }

        /// <summary>
        /// Returns the value for the given key if it exists, returns null if not.
        /// </summary>
        /// <param name="key">The key to search for.</param>
        /// <returns>The value in the KVP string, if not found returns null.</returns>
        public string Get(string key)
        {
            // A missing key yields null rather than an exception; callers must check for it.
            if (lookup.ContainsKey(key))
            {
                return lookup[key];
            }
            return null;
        }

        /// <summary>
        /// Sets the value for the given key.
        /// </summary>
        /// <param name="key">The key in search.</param>
        /// <param name="value">The value to assign or over-write.</param>
        public void Set(string key, string value)
        {
            // Adds the key or replaces its value, again ignoring case.
            lookup[key] = value;
        }
    }
}
