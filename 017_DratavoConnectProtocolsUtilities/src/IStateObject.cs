/*
 * Exposes a PA's component type and purpose, handles a ProtocolAdapterInfoMessage for initial
 * connection parameters, and adds and lists certificate data.
 */
using CommCommon;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HealthCheck;

namespace Dratavo.Connect.Protocols.Utilities.PACommon
{
    public interface IStateObject
    {
        ComponentType PaComponentType { get; }
        ProtocolAdapterPurpose PaPurpose { get; }

        void GetInitialConnectionParameters(ProtocolAdapterInfoMessage protocolAdapterInfoMessage);

        void AddCertificateData(CertificateData certificateData);

        List<CertificateData> GetCertificateList();
    }
}
