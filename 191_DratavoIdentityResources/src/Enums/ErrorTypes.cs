namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// SCIM Core resource Error Types
    /// </summary>
    public enum ErrorTypes
    {
        /// <summary>
        /// No error type
        /// </summary>
        None = 0,

        /// <summary>
        /// Protocol Error.
        /// </summary>
        Protocol = 1,

        /// <summary>
        /// HTTP Error.
        /// </summary>
        Http = 2,

        /// <summary>
        /// Fatal exception.
        /// </summary>
        Exception = 3,

        /// <summary>
        /// Policy Violation Error.
        /// </summary>
        PolicyViolation = 4
    }
}
