/*
 * Declares one case method per synthetic device property plus Default, each returning TResult, so
 * an implementation supplies a result for every property case. Because TResult is marked out, a
 * visitor whose result is string can be used where one returning object is expected, for reference
 * result types only.
 */
namespace Dratavo.Connect.Common.Definitions.ParsingUtilities
{
  /// <summary>
  /// The visit with default implementation that can be overridden for specific contexts.
  /// </summary>
  /// <typeparam name="TResult">The return type of the visitors functions.</typeparam>
  public interface ISyntheticPropertyVisitor<out TResult>
  {
    TResult CaseSyntheticDeviceName();

    TResult CaseSyntheticDeviceStatus();

    TResult CaseSyntheticActiveIpAddress();

    TResult CaseSyntheticLastSeenTime();

    TResult CaseSyntheticConnectionStatus();

    TResult CaseSyntheticLastConnectionCheckTime();

    TResult CaseSyntheticLastConnectionUpdateTime();

    TResult CaseSyntheticLastUpdate();

    TResult CaseSyntheticApprovalDate();

    TResult CaseSyntheticDiscoverDate();

    TResult CaseSyntheticComplianceStatus();

    TResult CaseSyntheticGroupName();

    TResult CaseSyntheticFullGroupPath();

    TResult CaseSyntheticDeviceTypeName();

    TResult CaseSyntheticProtocolAdapterName();

    TResult CaseSyntheticProtocolInstanceName();

    TResult CaseSyntheticProtocolName();

    TResult CaseSyntheticActiveProtocol();

    TResult CaseSyntheticSupportedProtocols();

    TResult CaseSyntheticDeviceHistoryRuleId();

    TResult CaseSyntheticNewFirmwareAvailable();

    /// <summary>
    /// The CertValidToUtc cases come in seven variants, one per certificate kind named in the
    /// suffix, each a separate method to implement.
    /// </summary>
    TResult CaseSyntheticCertValidToUtcWifi();

    TResult CaseSyntheticCertValidToUtcFilestore();

    TResult CaseSyntheticCertValidToUtcMqtt();

    TResult CaseSyntheticCertValidToUtcEthernet();

    TResult CaseSyntheticCertValidToUtcGeneric();

    TResult CaseSyntheticCertValidToUtcDeviceRegistry();

    TResult CaseSyntheticCertValidToUtcHttpServer();

    TResult CaseSyntheticLinkedPrinterId();

    TResult CaseSyntheticLinkedPrinterName();

    TResult CaseSyntheticLinkedAgentId();

    TResult CaseSyntheticLinkedAgentName();

    /// <summary>
    /// Declared without a body like every case here, so each implementation supplies its own
    /// Default result.
    /// </summary>
    TResult Default();
  }
}
