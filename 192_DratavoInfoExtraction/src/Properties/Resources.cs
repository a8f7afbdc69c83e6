namespace Dratavo.InfoExtraction.Properties
{
    /// <summary>
    /// Messages shown to the user.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// These are compile-time constants, not resource lookups, so the text does not vary by
        /// culture.
        /// </summary>
        internal const string FileTypeNotSupported = "This file type is not supported.";

        internal const string UnableToOpenFile = "The file could not be opened.";

        internal const string InputFileOfIncorrectType = "The file is not of a supported type.";

        internal const string FileCouldNotBeRead = "The file could not be read.";

        internal const string FailedToParseFile = "The file could not be parsed.";
    }
}
