/*
 * Copies every entry of one dictionary into another, rejecting a null collection and failing on
 * the first key the target already holds.
 */
using System;
using System.Collections.Generic;

namespace ExtensionMethods;

public static class DictionaryExtension
{
    public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
    {
        if (collection == null)
        {
            throw new ArgumentNullException("Collection is null");
        }

        foreach (var item in collection)
        {
            if (!source.ContainsKey(item.Key))
            {
                source.Add(item.Key, item.Value);
            }
            else
            {
                // Entries copied before the duplicate stay in the target, so a failure leaves it
                // partly merged.
                throw new Exception("Trying to add duplicate key - not allowed");
            }
        }
    }
}
