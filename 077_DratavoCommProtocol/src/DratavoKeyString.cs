/*
 * Holds a case-insensitive key/value bag that round-trips to delimited text like a=1;b="x";.
 * Deserialize splits the text into tokens by Separator and Quote, splits each token at its first
 * Equal, and stores unquoted numbers as int, long, ulong or double and everything else as
 * unescaped strings. Serialize writes each non-null value by its runtime type. Quote, Separator
 * and Equal live in one shared token array, which is also the set EscapeString escapes, so
 * switching Escape changes parsing and escaping together. Subkeys are nested key strings
 * serialized with the escape tokens and stored as string values.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using Dratavo.Comm.Protocol.JsonConverters;

namespace Dratavo.Comm.Protocol;

[JsonConverter(typeof(DratavoKeyStringJsonConverter))]
public class DratavoKeyString : ICollection<KeyValuePair<string, object>>, IEquatable<DratavoKeyString>
{
    private const char DefaultQuote = '"';
    private const char DefaultSeparator = ';';
    private const char DefaultEqual = '=';
    /// <summary>
    /// The alternate token set, used when Escape is true and always for subkeys, so a nested
    /// string's delimiters do not collide with the outer default ones.
    /// </summary>
    private const char EscapeQuote = '`';
    private const char EscapeSeparator = '|';
    private const char EscapeEqual = ':';
    private readonly IDictionary<string, object> _keyValue;
    /// <summary>
    /// Index 0 is the quote, 1 the separator and 2 the equal sign. Each instance gets its own
    /// array, and the instance EscapeString passes this same array, so the properties and the
    /// escaped characters always match.
    /// </summary>
    private readonly char[] _tokens = { DefaultQuote, DefaultSeparator, DefaultEqual };

    /// <summary>
    ///     Empty constructor which creates a concurrent key set
    /// </summary>
    public DratavoKeyString() { _keyValue = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase); }

    /// <summary>
    /// Wraps the caller's dictionary by reference, so its key comparer and thread-safety apply and
    /// later changes through either side are shared.
    /// </summary>
    public DratavoKeyString(IDictionary<string, object> keys) { _keyValue = keys; }

    public DratavoKeyString(string keys)
    {
        _keyValue = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // Parses with the default tokens, because Escape cannot be set before the constructor
        // runs.
        Deserialize(keys);
    }

    /// <summary>
    ///     Constructor with all the flexibility - specify whether an underlying dictionary is concurrent or not.
    /// </summary>
    /// <param name="concurrent"> Specify true to create a concurrent key set </param>
    public DratavoKeyString(bool concurrent) { _keyValue = concurrent ? new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); }

    /// <summary>
    ///     Check if the DratavoKeyString is using the standard separator and escape, or is it using custom escape settings
    /// </summary>
    public bool Escape
    {
        // Any token that differs from its default makes this true, so a custom token set also
        // reads as escaped even if it is not the backtick, bar and colon set.
        get => Quote != DefaultQuote || Separator != DefaultSeparator || Equal != DefaultEqual;
        set
        {
            if (value)
            {
                Quote = EscapeQuote;
                Separator = EscapeSeparator;
                Equal = EscapeEqual;
            }
            else
            {
                Quote = DefaultQuote;
                Separator = DefaultSeparator;
                Equal = DefaultEqual;
            }
        }
    }

    public char Quote
    {
        get => _tokens[0];
        set => _tokens[0] = value;
    }

    public char Separator
    {
        get => _tokens[1];
        set => _tokens[1] = value;
    }

    public char Equal
    {
        get => _tokens[2];
        set => _tokens[2] = value;
    }

    public bool AutoEscape { get; set; }

    public int Count => _keyValue.Count;

    public bool IsReadOnly => false;

    public object this[string key]
    {
        // A missing key yields null instead of throwing, so a missing key and a stored null look
        // the same here.
        get { _keyValue.TryGetValue(key, out var ret); return ret; }
        set => _keyValue[key] = value;
    }

    public static string EscapeString(string value, char[] tokens)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (tokens == null)
        {
            return value;
        }

        var len = value.Length;
        StringBuilder builder = null;
        var offset = 0;
        while (offset < len)
        {
            var idx = value.IndexOfAny(tokens, offset);
            if (idx < 0)
            {
                // offset is still 0 only when no token was found, so builder is non-null whenever
                // this branch appends.
                if (offset == 0)
                {
                    return value;
                }

                builder.Append(value.AsSpan(offset));
                break;
            }

            if (builder == null)
            {
                builder = new StringBuilder(len);
            }

            builder.Append(value.AsSpan(offset, idx - offset));
            builder.Append(string.Format(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)value[idx]));
            offset = idx + 1;
        }

        return builder.ToString();
    }

    public static string UnescapeString(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        var len = value.Length;
        StringBuilder builder = null;
        var offset = 0;
        while (offset < len)
        {
            var idx = value.IndexOf("\\u", offset);
            if (idx < 0 || idx + 6 > len)
            {
                if (offset == 0)
                {
                    return value;
                }

                builder.Append(value.AsSpan(offset));
                break;
            }

            if (builder == null)
            {
                builder = new StringBuilder(len);
            }

            builder.Append(value.AsSpan(offset, idx - offset));
            // If the four characters are not valid hex, the six characters are kept verbatim and
            // the scan resumes after them.
            if (int.TryParse(value.AsSpan(idx + 2, 4), NumberStyles.AllowHexSpecifier, null, out var ch))
            {
                builder.Append((char)ch);
            }
            else
            {
                builder.Append(value.AsSpan(idx, 6));
            }

            offset = idx + 6;
        }

        return builder.ToString();
    }

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return _keyValue.GetEnumerator(); }

    [ExcludeFromCodeCoverage] IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    [ExcludeFromCodeCoverage] public void Add(KeyValuePair<string, object> item) { _keyValue.Add(item); }

    [ExcludeFromCodeCoverage] public bool Remove(KeyValuePair<string, object> item) { return _keyValue.Remove(item); }

    [ExcludeFromCodeCoverage] public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { _keyValue.CopyTo(array, arrayIndex); }

    [ExcludeFromCodeCoverage] public bool Contains(KeyValuePair<string, object> item) { return _keyValue.Contains(item); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear()
    {
        _keyValue.Clear();
    }

    /// <summary>
    ///     Removes a key from the collection
    /// </summary>
    /// <param name="key"> the key to remove </param>
    /// <returns> true if the key was removed from the collection </returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Remove(string key) { return _keyValue.Remove(key); }

    /// <summary>
    /// Overwrites any existing value for the key, compared by the dictionary's comparer.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)] public void Set<T>(string key, T value) { _keyValue[key] = value; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)] public bool Contains(string key) { return _keyValue.ContainsKey(key); }

    /// <summary>
    /// A missing key or a null value returns false with default(T). A value of another type goes
    /// through ConvertTo(typeof(T)), and it counts as found only if that result is non-null.
    /// </summary>
    public bool GetAs<T>(string key, out T value)
    {
        _keyValue.TryGetValue(key, out var obj);
        if (obj != null && !(obj is T))
        {
            obj = obj.ConvertTo(typeof(T));
        }

        if (obj == null)
        {
            value = default;
            return false;
        }

        value = (T)obj;
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string GetString(string key)
    {
        _keyValue.TryGetValue(key, out var obj);
        // Strings come back as stored; other values use ToString, so a stored int 5 returns "5".
        if (obj is not string ret)
        {
            if (obj == null)
            {
                return null;
            }

            ret = obj.ToString();
        }

        return ret;
    }

    /// <summary>
    /// The typed getters return defaultValue when GetAs reports false, that is, when the key is
    /// missing or conversion yields null.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool GetBoolean(string key, bool defaultValue = false) { return GetAs(key, out bool value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetInt32(string key, int defaultValue = 0) { return GetAs(key, out int value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint GetUInt32(string key, uint defaultValue = 0) { return GetAs(key, out uint value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long GetInt64(string key, long defaultValue = 0L) { return GetAs(key, out long value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ulong GetUInt64(string key, ulong defaultValue = 0) { return GetAs(key, out ulong value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float GetSingle(string key, float defaultValue = 0) { return GetAs(key, out float value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double GetDouble(string key, double defaultValue = 0) { return GetAs(key, out double value) ? value : defaultValue; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DateTime GetDateTime(string key) { return GetAs(key, out DateTime value) ? value : default; }

    public DateTime GetDateTimeUtc(string key)
    {
        var ret = GetDateTime(key);
        // default(DateTime) means no value, so it is returned as is and not shifted by a time zone
        // conversion.
        if (ret != default)
        {
            ret = ret.ToUniversalTime();
        }

        return ret;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Guid GetGuid(string key) { return GetAs(key, out Guid value) ? value : default; }

    /// <summary>
    /// Always returns an instance, which is empty when the key is missing, and it parses with the
    /// escape tokens that SetSubkey writes with.
    /// </summary>
    public DratavoKeyString GetSubkey(string key)
    {
        var ret = new DratavoKeyString { Escape = true };
        var subkey = GetString(key);
        if (subkey != null)
        {
            ret.Deserialize(subkey);
        }

        return ret;
    }

    /// <summary>
    ///     Set a subkey into the collection with the specified key
    /// </summary>
    /// <param name="key"> the key of the subkey </param>
    /// <param name="subkey"> a <seealso cref="DratavoKeyString" /> representing the subkey </param>
    public void SetSubkey(string key, DratavoKeyString subkey)
    {
        // Changes the Escape setting of the caller's subkey object itself, not a copy.
        subkey.Escape = true;
        var subkeyString = subkey.Serialize();
        Set(key, subkeyString);
    }

    /// <summary>
    ///     Deserializes the specified stream.
    /// </summary>
    /// <param name="stream"> The stream. </param>
    public void Deserialize(string stream)
    {
        // Clearing first means that an empty or whitespace stream leaves the collection empty and
        // does not keep earlier entries.
        Clear();
        if (string.IsNullOrWhiteSpace(stream))
        {
            return;
        }

        // Each parsed token is a start index and length within stream; no substrings are made
        // until a key and value are found.
        var parsedTokens = DratavoStringTokenizer.ParseTokens(stream, Separator, Quote, false);
        foreach (var (tokenIdx, tokenLen) in parsedTokens)
        {
            var idx = tokenIdx;
            var equalPos = stream.IndexOf(Equal, tokenIdx);
            // Skips tokens with no Equal (IndexOf gives -1), with Equal at the token start (an
            // empty key), or whose first Equal falls past the token's end.
            if (equalPos <= tokenIdx || equalPos >= tokenIdx + tokenLen)
            {
                continue;
            }

            var keyLen = equalPos - tokenIdx;
            var valueIdx = equalPos + 1;
            // For token "a=12" at 0 with length 4: equalPos 1, keyLen 1, valueIdx 2, valueLen 2.
            var valueLen = tokenLen - keyLen - 1;
            // trim key and value
            DratavoStringTokenizer.Trim(stream, ref idx, ref keyLen);
            DratavoStringTokenizer.Trim(stream, ref valueIdx, ref valueLen);
            // A quoted value is kept as a string even if it looks numeric.
            var isString = DratavoStringTokenizer.RemoveQuote(stream, ref valueIdx, ref valueLen, Quote);
            if (!isString && Quote != DefaultQuote)
            {
                // With custom tokens, a value in the default quote is also accepted as a string.
                isString = DratavoStringTokenizer.RemoveQuote(stream, ref valueIdx, ref valueLen, DefaultQuote);
            }

            // Ultra-legacy - some SKS like *timeout=5000ld* ended with 'ld', which caused an exception. Let's remove it for backward compatibility
            if (!isString && valueLen >= 3 &&
                char.IsDigit(stream[valueIdx]) &&
                char.IsDigit(stream[valueIdx + valueLen - 3]) &&
                stream[valueIdx + valueLen - 2] == 'l' &&
                stream[valueIdx + valueLen - 1] == 'd')
            {
                // For example "5000ld" is cut to "5000" and then parsed as an int.
                valueLen -= 2;
            }

            var key = stream.Substring(idx, keyLen);
            var valueSpan = stream.AsSpan(valueIdx, valueLen);
            /* span call is slow to convert span to string - but what we can do is parse and just in terrible cases when we fail to parse e.g. int, long use string */
            var saveString = isString;
            // Parsing order decides the stored type: "12" becomes int, "3000000000" long, a value
            // too large for long but valid for ulong becomes ulong, "1.5" double, and "abc" falls
            // through to a string. These parses use the current culture.
            if (!saveString)
            {
                if (int.TryParse(valueSpan, out var intValue))
                {
                    Set(key, intValue);
                }
                else if (long.TryParse(valueSpan, out var longValue))
                {
                    Set(key, longValue);
                }
                else if (ulong.TryParse(valueSpan, out var ulongValue))
                {
                    Set(key, ulongValue);
                }
                else if (double.TryParse(valueSpan, out var doubleValue))
                {
                    Set(key, doubleValue);
                }
                else
                {
                    saveString = true;
                }
            }

            if (saveString)
            {
                // Both quoted values and unparsable unquoted values are unescaped before storing.
                Set(key, UnescapeString(new string(valueSpan)));
            }
        }
    }

    /// <summary>
    ///     Serializes this key string to the specified stream.
    /// </summary>
    /// <returns> The serialized result. </returns>
    public string Serialize()
    {
        // Every written pair, including the last, is followed by Separator, giving "a=1;b="x";".
        // Null values are skipped entirely, and an empty key writes the value with no key or Equal
        // before it.
        var ret = new StringBuilder(256);
        foreach (var keyvalue in _keyValue)
        {
            if (keyvalue.Value == null)
            {
                continue;
            }

            if (keyvalue.Key.Length > 0)
            {
                ret.Append(keyvalue.Key).Append(Equal);
            }

            var value = keyvalue.Value;
            if (value is string keyString)
            {
                // Strings are always quoted, but their contents are escaped only when AutoEscape
                // is true.
                ret.Append(Quote).Append(EscapeString(keyString)).Append(Quote);
            }
            else if (value is bool boolvalue)
            {
                // Booleans are written as 1 or 0, which Deserialize reads back as int.
                ret.Append(boolvalue ? '1' : '0');
            }
            else if (value is Enum)
            {
                // Enums are written as their Int32 value.
                var asInt = Convert.ToInt32(value);
                ret.Append(asInt.ToString());
            }
            else if (value is DateTime dt)
            {
                //unspecified datetime means no value
                if (dt != default)
                {
                    // Written as a file time number, which reads back as a long; a default
                    // DateTime writes an empty value after the Equal.
                    ret.Append(dt.ToFileTime());
                }
            }
            else if (value.GetType().IsPrimitive)
            {
                ret.Append(value.ToString());
            }
            else
            {
                // Non-primitive values are written unquoted as their escaped ToString text.
                ret.Append(EscapeString(value.ToString()));
            }

            ret.Append(Separator);
        }

        return ret.ToString();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string EscapeString(string value)
    {
        // With AutoEscape off, strings are written raw, so a value containing the quote or
        // separator changes how the text splits.
        if (!AutoEscape)
        {
            return value;
        }

        return EscapeString(value, _tokens);
    }

    /// <summary>
    ///     Converts this key string to a string representation.
    /// </summary>
    /// <returns> A string that represents the current object. </returns>
    public override string ToString() { return Serialize(); }

    public bool Equals(DratavoKeyString other)
    {
        // A null other gives a null count, which never equals Count, so the result is false.
        if (Count != other?.Count)
        {
            return false;
        }

        foreach (var pair in _keyValue)
        {
            var val1 = pair.Value;
            // Keys are looked up through other's indexer, so other's comparer applies and a
            // missing key reads as null.
            var val2 = other[pair.Key];
            // The mismatch handling is entered only when exactly one side is null or Equals fails;
            // two nulls count as equal.
            if (((val1 == null && val2 != null) || (val1 != null && val2 == null)) ||
                val1 != null && !val1.Equals(val2))
            {
                if (val1 == null || val2 == null)
                {
                    return false;
                }

                var type1 = val1.GetType();
                var type2 = val2.GetType();
                if (type1 == type2)
                {
                    if (type1 == typeof(string))
                    {
                        var str1 = UnescapeString((string)val1);
                        var str2 = UnescapeString((string)val2);
                        if (str1 != str2)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Values of the same non-string type that fail Equals are not equal.
                        return false;
                    }
                }
                else
                {
                    // Values of different types are compared after converting val2 to val1's type,
                    // so an int 5 can equal a long 5 if ConvertTo gives an int.
                    if (val1.Equals(val2.ConvertTo(type1)))
                    {
                        continue;
                    }

                    return false;
                }
            }
        }

        return true;
    }
}
