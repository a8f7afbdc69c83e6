namespace Dratavo.Cryptography.Scep.Transport.Request
{
    /// <summary>
    /// A fixed set of shared instances. Name is the value sent in the "operation" query parameter,
    /// and its setter is private so the names cannot be changed.
    /// </summary>
    public class Operation
    {
        private static readonly Operation _GetCaCapabilities = new Operation { Name = "GetCACaps" };
        private static readonly Operation _GetCaCertificates = new Operation { Name = "GetCACert" };
        private static readonly Operation _NextCaCertificates = new Operation { Name = "GetNextCACert" };
        private static readonly Operation PkiOperationField = new Operation { Name = "PKIOperation" };

        public static Operation GetGetCaCertificates
        {
            get { return _GetCaCertificates; }
        }

        public static Operation PkiOperation
        {
            get { return PkiOperationField; }
        }

        public string Name { get; private set; }
    }
}
