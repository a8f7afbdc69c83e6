// Stands in for Microsoft.Owin.HostString, IReadableStringCollection (the query string), IFormCollection (a
// url-encoded form body) and IHeaderDictionary of the Microsoft.Owin package.
namespace Microsoft.Owin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public struct HostString
    {
        public HostString(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString() => Value ?? string.Empty;
    }

    public interface IReadableStringCollection : IEnumerable<KeyValuePair<string, string[]>>
    {
        /// <summary>
        /// The values of the key joined by commas; null when absent.
        /// </summary>
        string this[string key] { get; }

        /// <summary>
        /// The values of the key joined by commas; null when absent.
        /// </summary>
        string Get(string key);
    }

    public interface IFormCollection : IReadableStringCollection
    {
    }

    public class ReadableStringCollection : IFormCollection
    {
        private readonly IDictionary<string, string[]> _values;

        public ReadableStringCollection(IDictionary<string, string[]> values)
        {
            // A null dictionary is accepted here and fails only on first use; the public class
            // throws ArgumentNullException in its constructor.
            _values = values;
        }

        public string this[string key] => _values.TryGetValue(key, out var values) ? string.Join(",", values) : null;

        public string Get(string key) => this[key];

        /// <summary>
        /// Parses "a=1&amp;b=2" (a query string or a url-encoded form body).
        /// </summary>
        public static ReadableStringCollection Parse(string text)
        {
            return new ReadableStringCollection((text ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Decode(pair[0]), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.Select(pair => pair.Length > 1 ? Decode(pair[1]) : string.Empty).ToArray(), StringComparer.OrdinalIgnoreCase));
        }

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    /// <summary>
    /// The headers of a request or response: by name, the values joined by commas; <see cref="GetValues"/> and
    /// <see cref="SetValues"/> give the single values.
    /// </summary>
    public interface IHeaderDictionary : IReadableStringCollection, IDictionary<string, string[]>
    {
        new string this[string key] { get; set; }

        string[] GetValues(string key);

        void SetValues(string key, params string[] values);

        /// <summary>
        /// Adds a value to the header's values.
        /// </summary>
        void Append(string key, string value);
    }

    internal sealed class HeaderDictionary : IHeaderDictionary
    {
        private readonly IDictionary<string, string[]> _headers;

        public HeaderDictionary(IDictionary<string, string[]> headers)
        {
            _headers = headers;
        }

        public string this[string key]
        {
            get => _headers.TryGetValue(key, out var values) ? string.Join(",", values) : null;
            // Null is stored here as a one-element array holding null; the public class removes
            // the header when the value is null or blank.
            set => _headers[key] = new[] { value };
        }

        public string[] GetValues(string key) => _headers.TryGetValue(key, out var values) ? values : null;

        public string Get(string key) => this[key];

        public void SetValues(string key, params string[] values) => _headers[key] = values;

        public void Append(string key, string value) =>
            _headers[key] = _headers.TryGetValue(key, out var values) ? values.Concat(new[] { value }).ToArray() : new[] { value };

        string[] IDictionary<string, string[]>.this[string key] { get => _headers[key]; set => _headers[key] = value; }

        public ICollection<string> Keys => _headers.Keys;

        public ICollection<string[]> Values => _headers.Values;

        public int Count => _headers.Count;

        public bool IsReadOnly => _headers.IsReadOnly;

        public void Add(string key, string[] value) => _headers.Add(key, value);

        public void Add(KeyValuePair<string, string[]> item) => _headers.Add(item);

        public void Clear() => _headers.Clear();

        public bool Contains(KeyValuePair<string, string[]> item) => _headers.Contains(item);

        public bool ContainsKey(string key) => _headers.ContainsKey(key);

        public void CopyTo(KeyValuePair<string, string[]>[] array, int arrayIndex) => _headers.CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<string, string[]>> GetEnumerator() => _headers.GetEnumerator();

        public bool Remove(string key) => _headers.Remove(key);

        public bool Remove(KeyValuePair<string, string[]> item) => _headers.Remove(item);

        public bool TryGetValue(string key, out string[] value) => _headers.TryGetValue(key, out value);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
