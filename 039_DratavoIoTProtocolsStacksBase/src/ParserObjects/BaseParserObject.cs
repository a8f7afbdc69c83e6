/*
 * Base for parser objects whose data is read and written by string key, backed by a thread-safe
 * store of extra items. Subclasses override GetObjectValue and TrySetValue to add their own named
 * keys, and the typed GetValue always goes through the override.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

using Dratavo.IoT.Common.Extensions;

namespace Dratavo.IoT.Protocols.Stacks.Base.ParserObjects
{
    public abstract class BaseParserObject
    {
        [JsonIgnore]
        public abstract string ParserObjectName { get; }

        [JsonIgnore]
        protected ConcurrentDictionary<string, object> AdditionalItems { get; } = new();

        /// <summary>
        /// CompareExchange with comparand and replacement both null leaves the field as it is and
        /// returns its current value as one atomic read; the uint and long overloads do the same
        /// with 0.
        /// </summary>
        protected T GetValue<T>(ref T item) where T : class => Interlocked.CompareExchange(ref item, null, null)!;

        protected void SetValue<T>(ref T item, T value) where T : class => Interlocked.Exchange(ref item, value);

        protected uint GetValue(ref uint item) => Interlocked.CompareExchange(ref item, 0, 0);

        protected void SetValue(ref uint item, uint value) => Interlocked.Exchange(ref item, value);

        protected long GetValue(ref long item) => Interlocked.CompareExchange(ref item, 0, 0);

        protected void SetValue(ref long item, long value) => Interlocked.Exchange(ref item, value);

        public virtual object? GetObjectValue(string key) => key != null && AdditionalItems.TryGetValue(key, out var value) ? value : null;

        public virtual bool TrySetValue(string key, string value, bool canAddNewItem = true)
        {
            // With canAddNewItem false only keys already in the store are updated; a null key
            // always fails.
            if (key == null || (!canAddNewItem && !AdditionalItems.ContainsKey(key)))
            {
                return false;
            }

            AdditionalItems[key] = value;
            return true;
        }

        public TValue? GetValue<TValue>(string key)
        {
            var value = GetObjectValue(key);
            // A value already of the requested type comes back as is, a JsonNode goes through the
            // conversion extension, and anything else, a missing key included, gives default.
            return value switch
            {
                TValue native => native,
                JsonNode node => node.GetValueOrDefault<TValue>(),
                _ => default
            };
        }
    }
}
