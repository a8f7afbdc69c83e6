/*
 * Base for parser objects that expose values by string key: subclasses map known keys to typed
 * properties and defer every other key to a concurrent dictionary of additional items.
 * GetValue<TValue> builds on GetObjectValue and converts JsonNode values. Protected helpers give
 * atomic reads and writes of reference, uint and long fields.
 */
using Dratavo.Connect.Common.Extensions;
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;

public abstract class BaseParserObject
{
    /// <summary>
    /// Passing null as both comparand and new value never changes the field but returns its current
    /// value atomically.
    /// </summary>
    protected T? GetValue<T>(ref T? item)
        where T : class =>
        Interlocked.CompareExchange(ref item, null, null);

    protected void SetValue<T>(ref T? item, T? value) where T : class =>
        Interlocked.Exchange(ref item, value);
    
    /// <summary>
    /// Comparing with 0 and writing 0 leaves the value unchanged whatever it is, so this is an
    /// atomic read.
    /// </summary>
    protected uint GetValue(ref uint item) => Interlocked.CompareExchange(ref item, 0, 0);

    protected void SetValue(ref uint item, uint value) => Interlocked.Exchange(ref item, value);
    
    protected long GetValue(ref long item) => Interlocked.CompareExchange(ref item, 0, 0);

    protected void SetValue(ref long item, long value) => Interlocked.Exchange(ref item, value);

    public virtual object? GetObjectValue(string key)
    {
        if (key is null || !AdditionalItems.TryGetValue(key, out object? item))
        {
            return null;
        }

        return item;
    }
    /// <summary>
    /// With canAddNewItem false only existing keys may be overwritten; the null-forgiving operator
    /// only silences the warning, so a null value is stored as is.
    /// </summary>
    public virtual bool TrySetValue(string key, string? value, bool canAddNewItem = true)
    {
        if (key is null || (!canAddNewItem && !AdditionalItems.ContainsKey(key)))
        {
            return false;
        }
        AdditionalItems[key] = value!;
        return true;
    }

    /// <summary>
    /// A value already of type TValue is returned directly, a JsonNode is converted, and anything
    /// else, including a missing key, yields default.
    /// </summary>
    public TValue? GetValue<TValue>(string key)
    {
        object? value = GetObjectValue(key);
        return value switch
               {
                   TValue valueAsT => valueAsT,
                   JsonNode valueAsJsonNode => valueAsJsonNode.GetValueOrDefault<TValue>(),
                   _ => default(TValue)
               };
    }

    [JsonIgnore]
    public abstract string ParserObjectName { get; }
    [JsonIgnore]
    protected ConcurrentDictionary<string, object> AdditionalItems { get; } = new ConcurrentDictionary<string, object>();
}
