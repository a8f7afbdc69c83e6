namespace Dratavo.CloudLink.Abstractions.Exceptions
{
    /// <summary>
    /// Provides error code values as constants which are used for exception handling
    /// across the DRATAVO CloudLink solution.
    /// </summary>
    public class ExceptionCodesKeyName
    {
        /// <summary>
        /// The error code key name used in the exceptions
        /// </summary>
        public const string ConfigurationRequired = "ConfigurationRequired";
    }
}
