using System.Linq;

namespace Dratavo.Cryptography.Scep.Transport.Response
{
    /// <summary>
    ///     Represents a SCEP capability.
    /// </summary>
    public class Capability
    {
        /// <summary>
        ///     The SCEP capability that indicates that the server supports retrieval of the next CA certificate.
        /// </summary>
        public static Capability NextCACert => NextCaCertField;

        /// <summary>
        ///     The SCEP capability that indicates that the server has the POSTPKIOperation capability.
        /// </summary>
        public static Capability PostPkiOperation => PostPkiOperationField;

        /// <summary>
        ///     The SCEP capability that indicates that the server supports certificate renewal.
        /// </summary>
        public static Capability Renewal => RenewalField;

        /// <summary>
        ///     The SCEP capability that indicates that the server supports SHA-512.
        /// </summary>
        public static Capability Sha512 => Sha512Field;

        /// <summary>
        ///     The SCEP capability that indicates that the server supports SHA-256.
        /// </summary>
        public static Capability Sha256 => Sha256Field;

        /// <summary>
        ///     The SCEP capability that indicates that the server supports SHA-1.
        /// </summary>
        public static Capability Sha1 => Sha1Field;

        /// <summary>
        ///     The SCEP capability that indicates that the server supports Triple DES.
        /// </summary>
        public static Capability TripleDes => TripleDesField;

        /// <summary>
        ///     Gets the name of the capability.
        /// </summary>
        /// <value>A string that represents the name of the capability, e.g. SHA-512.</value>
        public string Name { get; private set; }

        /// <summary>
        ///     Attempts to convert a string capability name into a <see cref="Capability" /> instance.
        /// </summary>
        /// <param name="name">The string representation of the capability, e.g. "DES3" for Triple‑DES.</param>
        /// <param name="capability">
        ///     When this method returns, contains the <see cref="Capability" /> that matches <paramref name="name" />
        ///     if one was found; otherwise <c>null</c>.
        /// </param>
        /// <returns>True if a matching capability was found; false otherwise.</returns>
        /// <remarks>
        ///     The comparison is performed case‑insensitively against the pre‑defined capabilities that have
        ///     been initialized in this class (e.g. <c>NextCACert</c>, <c>PostPkiOperation</c>, etc.).
        /// </remarks>
        public static bool TryParse(string name, out Capability capability)
        {
            // Matching upper-cases both sides, so "sha-256" and "SHA-256" both map to Sha256; a
            // null name throws here rather than returning false.
            capability = AllCapabilities
                .FirstOrDefault(c => c.Name.ToUpperInvariant() == name.ToUpperInvariant());
            // Callers get back one of the shared instances, so reference comparison against
            // Capability.Sha256 and the others holds.
            return capability != null;
        }

        #region Predefined capabilities

        /// <summary>
        /// Each capability exists once and Name has a private setter, so these instances are shared
        /// and cannot be altered from outside.
        /// </summary>
        private static readonly Capability NextCaCertField = new Capability { Name = "GetNextCACert" };

        private static readonly Capability PostPkiOperationField = new Capability { Name = "POSTPKIOperation" };

        private static readonly Capability RenewalField = new Capability { Name = "Renewal" };

        private static readonly Capability Sha512Field = new Capability { Name = "SHA-512" };

        private static readonly Capability Sha256Field = new Capability { Name = "SHA-256" };

        private static readonly Capability Sha1Field = new Capability { Name = "SHA-1" };

        /// <summary>
        /// The wire name for Triple DES is "DES3"; TryParse matches only these exact spellings
        /// apart from case.
        /// </summary>
        private static readonly Capability TripleDesField = new Capability { Name = "DES3" };

        /// <summary>
        /// TryParse searches only this array, so a capability added above without being listed here
        /// can never be parsed.
        /// </summary>
        private static readonly Capability[] AllCapabilities =
        {
            NextCaCertField, PostPkiOperationField, RenewalField, Sha512Field, Sha256Field, Sha1Field, TripleDesField
        };

        #endregion
    }
}
