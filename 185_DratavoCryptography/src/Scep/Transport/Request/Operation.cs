namespace Dratavo.Cryptography.Scep.Transport.Request
{
    /// <summary>
    ///     Represents a SCEP Operation.
    ///     Operations like GetCACaps, GetNextCACert, PKIOperation, GetCACert are managed in a singleton manner.
    /// </summary>
    public class Operation
    {
        /// <summary>
        ///     Gets GetCACaps Operation Singleton
        /// </summary>
        public static Operation GetGetCaCapabilities => _GetCaCapabilities;

        /// <summary>
        ///     Gets GetCACert Operation Singleton
        /// </summary>
        public static Operation GetGetCaCertificates => _GetCaCertificates;

        /// <summary>
        ///     Gets GetNextCACert Operation Singleton
        /// </summary>
        public static Operation NextCaCertificates => _NextCaCertificates;

        /// <summary>
        ///     Gets PKIOperation Operation Singleton
        /// </summary>
        public static Operation PkiOperation => PkiOperationField;

        /// <summary>
        ///     Gets the name of the Operation.
        /// </summary>
        /// <returns>String that represent the name of the Operation. ie. GetCACert.</returns>
        public string Name { get; private set; }

        #region Singleton Startup

        /// <summary>
        /// Each operation exists once with a fixed Name; GetUrl sends Name verbatim as the
        /// operation query value, so these strings must match the server's spelling exactly.
        /// </summary>
        private static readonly Operation _GetCaCapabilities = new Operation { Name = "GetCACaps" };

        private static readonly Operation _GetCaCertificates = new Operation { Name = "GetCACert" };

        private static readonly Operation _NextCaCertificates = new Operation { Name = "GetNextCACert" };

        /// <summary>
        /// Name has a private setter, so these shared instances cannot be renamed by callers.
        /// </summary>
        private static readonly Operation PkiOperationField = new Operation { Name = "PKIOperation" };

        #endregion Singleton Startup
    }
}
