/*
 * Helpers for filling string-keyed dictionaries from objects whose key is read by reflection from
 * a named string property through PropertyHelper.GetStringProperty. Also provides a replace-or-add
 * helper and a NameValueCollection conversion. The add helpers log and return false instead of
 * throwing when given null input, a missing or non-string key property, or a duplicate key.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Serilog;
using System;
using System.Reflection;

namespace Dratavo.Connect.Common.Definitions.ParsingUtilities
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The logger is created on first use and tagged with this class as its source context.
        /// </summary>
        private static readonly Lazy<ILogger>
            LazyLog = new Lazy<ILogger>(() => Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!));

        private static ILogger Log  => LazyLog.Value;

        public static bool TryAddItem<T>(this Dictionary<string, T> dictionary, T t, string keyName)
        {
            if (t == null)
            {
                Log.Error("Null argument");
                return false;
            }
            if (dictionary == null)
            {
                Log.Error("Null argument");
                return false;
            }

            string? key;
            // The key is looked up on the static type T. When T is inferred as object or a base
            // type, properties declared only on the runtime type are not found.
            if (!PropertyHelper.GetStringProperty(t, keyName, out key))
            {
                Log.Error("Invalid property");
                return false;
            }

            // A duplicate key returns false and leaves the existing entry untouched.
            if (!dictionary.TryAdd(key, t))
            {
                Log.Error("Invalid property");
                return false;
            }
            return true;
        }

        public static bool TryAddItems<T>(this Dictionary<string, T> dictionary, List<T>? items, string keyName)
        {
            if (items == null || dictionary == null)
            {
                Log.Error("Null argument");
                return false;
            }

            // Items are added one at a time and the loop stops at the first failure, so earlier
            // items stay added. For example, items keyed a, b, a leave a and b in the dictionary,
            // and the call returns false.
            foreach(T t in items)
            {
                string? key;
                if (!PropertyHelper.GetStringProperty(t, keyName, out key))
                {
                    Log.Error("Key {KeyName} not found", keyName);
                    return false;
                }

                if (!dictionary.TryAdd(key, t))
                {
                    Log.Error("Key {Key} could not be added", key);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Rejects a null key or item, and a key already present, logging each case. Otherwise it
        /// adds the pair.
        /// </summary>
        private static bool TryAdd<TA,TB>(this IDictionary<TA, TB> dictionary, TA key, TB? item)
        {
            if (key == null || item == null)
            {
                Log.Error("Null item or key");
                return false;
            }

            if (dictionary.ContainsKey(key))
            {
                Log.Error("Duplicate key: {Key}", key);
                return false;
            }

            dictionary.Add(key, item);
            return true;
        }

        /// <summary>
        /// Not an extension method. It changes the dictionary passed in and returns the same
        /// instance. An existing key's value is replaced by removing and re-adding it. A null
        /// dictionary or key throws.
        /// </summary>
        public static Dictionary<string, T> AddOrReplaceDictionaryEntry<T>(Dictionary<string, T> dictionary, T item, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
                dictionary.Add(key, item);
            }
            else
                dictionary.Add(key, item);

            return dictionary;
        }

        /// <summary>
        /// A null collection gives an empty dictionary. A null key in AllKeys is skipped, since Add
        /// would throw on it.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(this NameValueCollection? input) 
        {
            var result = new Dictionary<string, string>();
            if (input == null) 
                return result;

            foreach (var key in input.AllKeys)
            {
                if (key is null)
                {
                    continue;
                }

                // The NameValueCollection indexer joins a key's several values with commas, so
                // "a=1&a=2" style input yields "1,2". A key whose value is null still gets an
                // entry holding null.
                result.Add(key, input[key]!);
            }

            return result;
        }
    }
}
