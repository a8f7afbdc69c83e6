namespace Dratavo.IoT.Protocols.Stacks.Base.Statistics;

using Dratavo.IoT.Protocols.Stacks.Base.JsonParser;

/// <summary>
/// Service that records statistics on the protocol adapter's processing and sending of requests and responses/alerts.
/// </summary>
public interface IStatisticsService : IPicTelemetryService
{
    /// <summary>
    /// Signals that a request was received and that processing/parsing is starting.
    /// </summary>
    void SignalRequestProcessingStart();

    /// <summary>
    /// Signals that a request was received and that processing/parsing has completed.
    /// </summary>
    void SignalRequestProcessingComplete();

    /// <summary>
    /// Signals that a request was received and the total time it took to process/parse the request.
    /// </summary>
    /// <param name="timeMs">Total time it took to receive the request from a device and process/parse the request.</param>
    void SignalRequestProcessingTime(double timeMs);

    /// <summary>
    /// Signals that a request was deserialized and the time it took to do that deserialization.
    /// </summary>
    /// <param name="timeMs">Total time it took to deserialize the request from the PA to MS.</param>
    void SignalRequestDeserializeTime(double timeMs);

    /// <summary>
    /// Signals that a request size.
    /// </summary>
    /// <param name="totalBytes">Data size of the request to the protocol adapter.</param>
    void SignalRequestData(long totalBytes);

    /// <summary>
    /// Signals that a protocol request has been initiated.
    /// </summary>
    void SignalApiInstanceRequestStart();

    /// <summary>
    /// Signals that a protocol request has completed.
    /// </summary>
    void SignalApiInstanceRequestComplete();

    /// <summary>
    /// Signals the total time that the protocol request spent on a device.
    /// </summary>
    /// <param name="timeMs">Total time for the protocol request made from the MDM server to the protocol adapter(on a device), including the time it took to process/parse the request in the protocol adapter.</param>
    void SignalApiInstanceRequestTime(double timeMs);

    /// <summary>
    /// Signals the data size of the protocol request response sent through the MDM server.
    /// </summary>
    /// <param name="totalBytes">Data size of the protocol request data packet.</param>
    void SignalApiInstanceRequestDataSent(long totalBytes);

    /// <summary>
    /// Signals that a response or alert needs to be generated and that the processing is starting.
    /// </summary>
    void SignalResponseOrAlertProcessingStart();

    /// <summary>
    /// Signals that the response or alert has been sent.
    /// </summary>
    void SignalResponseOrAlertProcessingComplete(PAToMSMessageType messageType);

    /// <summary>
    /// Signals that the response or alert has been received and the total time it took to process/parse the response/alert, serialize it to JSON.
    /// </summary>
    /// <param name="timeMs">Total time it took to generate the response/alert from a device, process/parse the request, serialize it to JSON.</param>
    void SignalResponseOrAlertProcessingTime(double timeMs, PAToMSMessageType messageType);

    /// <summary>
    /// Signals that a response or alert needs to be sent.
    /// </summary>
    void SignalResponseOrAlertSendStart(PAToMSMessageType messageType);

    /// <summary>
    /// Signals the total time that the response/alert serialization to JSON took.
    /// </summary>
    /// <param name="timeMs">Total time for the protocol request made from the MDM server to the protocol adapter(on a device).</param>
    void SignalResponseOrAlertSerializeTime(double timeMs, PAToMSMessageType messageType);

    /// <summary>
    /// Signals that a transport timeout has occurred.
    /// </summary>
    void SignalTransportTimeout();

    /// <summary>
    /// Signals that a transaction timeout has occurred.
    /// </summary>
    void SignalTransactionTimeout();

    /// <summary>
    /// Signals the data size of the response or alert being sent to the MDM server.
    /// </summary>
    /// <param name="totalBytes">Data size of the response or alert.</param>
    void SignalResponseOrAlertDataSent(long totalBytes, PAToMSMessageType messageType);
}
