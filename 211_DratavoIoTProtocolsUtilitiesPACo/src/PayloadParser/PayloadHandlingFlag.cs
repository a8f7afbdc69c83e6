namespace Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser
{
    /// <summary>
    /// Controls how the payload parser treats fields that are absent, null or empty.
    /// </summary>
    public enum PayloadHandlingFlag
    {
        /// <summary>
        /// Fail if a field is missing and a default value is unavailable
        /// </summary>
        Strict,

        /// <summary>
        /// Use the default value specified by the <see cref="Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser.ProductPackageDataPropertyAttribute.DefaultValue"/> property
        /// if a field is missing.
        /// </summary>
        IgnoreMissingFields,

        /// <summary>
        /// Pass over fields without failing if they are either 
        /// missing or have a null or empty value.
        /// </summary>
        IgnoreMissingNullAndEmptyFields
    }
}
