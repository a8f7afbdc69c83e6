/*
 * Small extension helpers for null-tolerant checks, dictionary lookups with a fallback value, and
 * string trimming.
 */
namespace Dratavo.Connect.Common.Extensions;

public static class TypeExtensions
{
	public static string ToQueryString(this DateTimeOffset? dto)
	{
		// Format "u" writes the value in UTC using the universal sortable pattern ending in Z. A
		// null value gives an empty string.
		return dto?.ToString("u") ?? string.Empty;
	}

	public static bool HasItems<T>(this ICollection<T>? collection)
	{
		return (collection != null) && (collection.Count > 0);
	}

	public static bool ContainsIgnoreCase(this string stringA, string stringB)
	{
		return stringA.ToUpper().Contains(stringB.ToUpper());
	}

	public static TVal? GetOrDefault<TKey, TVal>(this Dictionary<TKey, TVal> dict, TKey key)
	{
		if (dict.TryGetValue(key, out var result))
			return result;

		return default;
	}
	public static TVal GetOrDefault<TKey, TVal>(this Dictionary<TKey, TVal> dict, TKey key, TVal defaultValue)
	{
		if (dict.TryGetValue(key, out var result))
			return result;

		return defaultValue;
	}

	public static string TrimEndIfApplies(this string? original, string endToTrim)
	{
		if (original is null)
			return original!;

		// Only one occurrence is removed, so "a.txt.txt" trimmed by ".txt" becomes "a.txt". The
		// match is case-sensitive.
		if (original.EndsWith(endToTrim))
			return original[..^endToTrim.Length];

		return original;
	}

	public static string? TrimAfter(this string? original, string trimTarget)
	{
		if (string.IsNullOrEmpty(original))
			return original;

		// Cuts the string at the first case-insensitive match. For example, "Name=Abc;Key" with
		// ";KEY" returns "Name=Abc". When nothing matches, the input comes back unchanged.
		var indexOfTarget = original.IndexOf(trimTarget, StringComparison.InvariantCultureIgnoreCase);
		if (indexOfTarget is -1)
			return original;

		return original[..indexOfTarget];
	}

	public static string? EmptyOrWhitespaceToNull(this string? original)
	{
		if (string.IsNullOrWhiteSpace(original))
			return null;

		return original;
	}
}
