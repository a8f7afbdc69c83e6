namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

/// <summary>
/// Unknown is the zero default and marks an unset version type.
/// </summary>
public enum VersionTypes : byte
{
    // Should never be used by filters.
    Unknown,
    // Follows semantic versioning.
    Strict,
    // Allows for partial versions such as `1` or `1.2` and comparison strings such as `1.2.x` or `1.x`.
    NonStrict
}
