namespace Dratavo.ExpressionFilters.Filter.Symbols.Symbol;

/// <summary>
/// The datatype of a symbol
/// </summary>
public enum SymbolTypes
{
    // Do not use - only to catch errors
    Unknown,
    // A boolean (True or False) value.
    Boolean,
    // An unsigned byte (0 to 255).
    Byte,
    // A short.
    Short,
    // An integer.
    Integer,
    // A long.
    Long,
    // A floating-point.
    Float,
    // A character string.
    //The length can be any size, or zero. There is no set size limit and the string can exceed 4095 bytes.
    String,
    // A date. With the resolution of `ticks`.
    Date,
    // A version string with support for comparison. Can be strict (as per sem ver) or non-strict (with partial support 'x' and '^').
    Version,
    // Memory assignment
    Memory,
    // Enumerated constant values as defined within a code table.
    // These are evaluated by using the value as if it were an integer.
    Enum,
    // A binary array of fixed length, padded if value is storing less value than length.
    Binary,
    // A product version resource text, compared through its normalized semantic version.
    ExtendedVersion
}
