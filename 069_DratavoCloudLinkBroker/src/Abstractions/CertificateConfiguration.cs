using Dratavo.NetStandard.Abstractions;

namespace Dratavo.CloudLink.Broker.Abstractions
{
    /// <summary>
    /// A certificate in the settings file: a protected file path or base64 data, and its protected password.
    /// </summary>
    public sealed class CertificateConfiguration
    {
        public StringEnvelope Certificate { get; set; }

        public StringEnvelope Password { get; set; }
    }
}
