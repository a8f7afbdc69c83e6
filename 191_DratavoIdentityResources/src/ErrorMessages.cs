namespace Dratavo.Identity.Resources;

/// <summary>
/// Message templates for argument checks; {0} is the parameter name or value.
/// </summary>
internal static class ErrorMessages
{
    internal const string ParamCanNotBeNull = "{0} can not be null or empty.";
    internal const string ParamHvEmptyEntry = "{0} has an empty entry.";
    internal const string ParamHvDuplicateEntry = "{0} has duplicate entries.";
    internal const string ParamShouldHaveValidValue = "{0} should have a valid value.";
    internal const string UrlNotWellFormatted = "{0} is not a well-formed absolute URL.";
}
