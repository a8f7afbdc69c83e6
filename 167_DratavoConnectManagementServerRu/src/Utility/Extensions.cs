namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Utility;

public static class Extensions
{
	/// <summary>
	/// Null gives an empty string instead of throwing.
	/// </summary>
	public static string NullFriendlyToString<T>(this IEnumerable<T> array)
	{
		if (array == null)
			return "";

		return string.Join<T>(",", array);
	}

    public static bool HasEntries<T>(this IEnumerable<T> array)
    {
        if (array == null)
            return false;

        // Count() can enumerate the whole sequence; null counts as having no entries.
        return array.Count() > 0;
    }

    public static bool ContainsAny<T>(this HashSet<T> thisHash, IEnumerable<T> needles)
    {
        foreach(var item in needles)
		{
			if(thisHash.Contains(item))
				return true;
		}
		return false;
    }

    /// <summary>
    /// Linear Contains for each needle, so cost grows with both sizes; the HashSet overload avoids
    /// this.
    /// </summary>
    public static bool ContainsAny<T>(this IEnumerable<T> thisSource, IEnumerable<T> needles)
    {
        foreach (var item in needles)
        {
            if (thisSource.Contains(item))
                return true;
        }
        return false;
    }
}
