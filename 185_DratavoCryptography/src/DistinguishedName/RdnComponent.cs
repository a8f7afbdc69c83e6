namespace Dratavo.Cryptography.DistinguishedName
{
    /// <summary>
    /// Represents a RDN component.
    /// </summary>
    public class RdnComponent
    {
        /// <summary>
        /// Constructs a new RDN component.
        /// </summary>
        /// <param name="type">
        /// The type of the RDN component.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        /// <param name="value">
        /// The value of the RDN component.
        /// <para />
        /// <b>Required.</b>
        /// </param>
        public RdnComponent(string type, string value)
        {
            // There is no validation, so a null or empty type or value is stored as given. Type
            // stays settable because the parser upper-cases it in place.
            Type = type;
            Value = value;
        }

        /// <summary>
        /// Constructs a new RDN component.
        /// </summary>
        public RdnComponent()
        {
        }

        /// <summary>
        /// The type of the RDN component.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The value of the RDN component.
        /// </summary>
        public string Value { get; set; }
    }
}
