using System.Collections.Specialized;
using System.Reflection;
using Serilog;

namespace Dratavo.IoT.Common.Definitions.ParsingUtilities;

public static class DictionaryExtensions
{
    /// <summary>
    /// Created lazily so the Serilog context is taken from the static logger only on first use,
    /// after logging has been configured; the context is the declaring type of the lambda.
    /// </summary>
    private static readonly Lazy<ILogger> LazyLog = new(() => Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!)!);

    private static ILogger Log => LazyLog.Value;

    /// <summary>
    /// This method is used to check if a key exists, and add to a dictionary.
    /// If the key exists, it will break and return without adding.
    /// </summary>
    public static bool TryAddItem<T>(this Dictionary<string, T> dictionary, T t, string keyName)
    {
        if (t == null)
        {
            Log.Error($"Null argument");
            return false;
        }

        if (dictionary == null)
        {
            Log.Error($"Null argument");
            return false;
        }

        // The key is read by reflection from the public string property named by keyName; a
        // missing property or a null value fails here.
        if (!PropertyHelper.GetStringProperty(t, keyName, out string key))
        {
            Log.Error($"Invalid property");
            return false;
        }

        // Resolves to the private TryAdd below, which logs and returns false on a duplicate key
        // instead of throwing.
        if (!dictionary.TryAdd(key, t))
        {
            Log.Error($"Invalid property");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Adds an item to the <see cref="IDictionary{TKey,TValue}"/> with the provided key.
    /// Works like the generic <see cref="Dictionary{TKey,TValue}.Add"/> but logs an error
    /// and returns false when the key or item is null or the key already exists.
    /// </summary>
    private static bool TryAdd<TA,TB>(this IDictionary<TA,TB> dictionary, TA key, TB item)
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
    /// This method is used replace a key value and add new kay and value to a dictionary.
    /// If the key doesn't, it will we add to Dictionary without replacing.
    /// </summary>
    public static Dictionary<string, T> AddOrReplaceDictionaryEntry<T>(Dictionary<string, T> dictionary, T item, string key)
    {
        // Remove then Add gives the same result as assigning through the indexer; the key ends up
        // holding the new item either way.
        if (dictionary.ContainsKey(key))
        {
            dictionary.Remove(key);
            dictionary.Add(key, item);
        }
        else
        {
            dictionary.Add(key, item);
        }
        return dictionary;
    }

    public static Dictionary<string, string> ToDictionary(this NameValueCollection input)
    {
        var dictionary = new Dictionary<string, string>();

        if (input is not null)
        {
            foreach (var singleKey in input.AllKeys)
            {
                if (singleKey is null)
                {
                    continue;
                }

                // A null key from AllKeys would make Add throw; the values of a repeated name
                // arrive joined into one comma separated string.
                dictionary.Add(singleKey, input[singleKey]!);
            }
        }

        return dictionary;
    }

    /// <summary>
    /// Stops at the first failing item, so items added before it stay in the dictionary; the call
    /// is not all or nothing.
    /// </summary>
    public static bool TryAddItems<T>(this Dictionary<string, T> dictionary, List<T> items, string keyName)
    {
        if (items == null || dictionary == null)
        {
            Log.Error("Null argument");
            return false;
        }
        foreach (var t in items)
        {
            if (!PropertyHelper.GetStringProperty(t, keyName, out string key))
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
}
