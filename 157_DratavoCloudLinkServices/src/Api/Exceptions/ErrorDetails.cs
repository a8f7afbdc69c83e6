namespace Dratavo.CloudLink.Services.Api.Exceptions
{
    /// <summary>
    /// Represents detailed error object for JSON serialization
    /// </summary>
    public class ErrorDetails
    {
        /// <summary>
        /// General message that describes occurred error
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Set of key-value pairs that supplies additional details on the error
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "As designed")]
        public string[] Data { get; set; }
    }
}
