/*
 * Statistics sink that extends PIC telemetry with signals for request handling, API instance
 * requests, responses and alerts, and timeouts. Times are passed as double milliseconds and data
 * sizes as long byte counts.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base.Statistics;

public interface IStatisticsService : IPicTelemetryService
{
    void SignalRequestProcessingStart();

    void SignalRequestProcessingComplete();

    void SignalRequestProcessingTime(double timeMs);

    void SignalRequestDeserializeTime(double timeMs);

    void SignalRequestData(long totalBytes);

    void SignalApiInstanceRequestStart();

    void SignalApiInstanceRequestComplete();

    void SignalApiInstanceRequestTime(double timeMs);

    void SignalApiInstanceRequestDataSent(long totalBytes);

    /// <summary>
    /// Processing start carries no message type; the type is supplied at completion, timing,
    /// serialization and send.
    /// </summary>
    void SignalResponseOrAlertProcessingStart();

    void SignalResponseOrAlertProcessingComplete(PAToMSMessageType messageType);
    
    void SignalResponseOrAlertProcessingTime(double timeMs, PAToMSMessageType messageType);
    
    void SignalResponseOrAlertSendStart(PAToMSMessageType messageType);
    
    void SignalResponseOrAlertSerializeTime(double timeMs, PAToMSMessageType messageType);
    
    void SignalTransportTimeout();
    
    void SignalTransactionTimeout();

    void SignalResponseOrAlertDataSent(long totalBytes, PAToMSMessageType messageType);
}
