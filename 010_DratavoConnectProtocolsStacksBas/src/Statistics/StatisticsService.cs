/*
 * Records operational metrics through System.Diagnostics.Metrics instruments created once on one
 * Meter. They cover request handling, per-instance requests, response or alert delivery, timeouts
 * and PIC jobs. The static Instance lets any code call the Signal methods without holding a
 * reference. It starts tagged with component id N/A, and Initialize swaps in a fresh service
 * carrying the real id. Counters add one per event, and histograms record milliseconds or bytes.
 * The response or alert instruments add a messageType tag so values can be split by message type.
 */
using System.Collections.Generic;
using System.Diagnostics.Metrics;

namespace Dratavo.Connect.Protocols.Stacks.Base.Statistics;

/// <summary>
/// Publishes PA metrics on a single Meter named dratavo.pa; every instrument shares its
/// component-id tag.
/// </summary>
public class StatisticsService : IStatisticsService, IPicTelemetryService
{
    public const string PaMeterName = "dratavo.pa";
    /// <summary>
    /// Built eagerly so Signal calls work even if Initialize is never called; measurements made
    /// then report under N/A.
    /// </summary>
    public static IStatisticsService Instance { get; private set; } = new StatisticsService(null);
    
    protected Meter PaMeter { get; private set; }

    private StatisticsService(string? componentId)
    {
        // The meter-level tag is attached to every instrument on this meter; with a null id its
        // value is the literal N/A.
        var meterOptions = new MeterOptions(PaMeterName)
        {
            Version = "1.0.0",
            Tags = [new KeyValuePair<string, object?>("dratavo.pa.id", componentId ?? "N/A")]
        };
        PaMeter  = new Meter(meterOptions);
        
        // Instrument names form a dotted hierarchy under the meter name. The unit argument is only
        // metadata and converts nothing, so callers must pass milliseconds and bytes themselves.
        RequestProcessingStart = PaMeter.CreateCounter<int>("dratavo.pa.request.processing.start");
        RequestProcessingComplete = PaMeter.CreateCounter<int>("dratavo.pa.request.processing.complete");
        RequestProcessingTime = PaMeter.CreateHistogram<double>("dratavo.pa.request.processing.time", "ms");
        RequestDeserializeTime = PaMeter.CreateHistogram<double>("dratavo.pa.request.deserialize.time", "ms");
        RequestData = PaMeter.CreateHistogram<long>("dratavo.pa.request.data", "bytes");
        
        ApiInstanceRequestStart = PaMeter.CreateCounter<int>("dratavo.pa.instance.request.start");
        ApiInstanceRequestComplete = PaMeter.CreateCounter<int>("dratavo.pa.instance.request.complete");
        // An up-down counter can also decrease, unlike the plain counters, which lets it track how
        // many instance requests are in flight.
        ApiInstanceRequestsActive = PaMeter.CreateUpDownCounter<int>("dratavo.pa.instance.request.active");
        ApiInstanceRequestTime = PaMeter.CreateHistogram<double>("dratavo.pa.instance.request.time", "ms");
        ApiInstanceRequestData = PaMeter.CreateHistogram<long>("dratavo.pa.instance.request.data", "bytes");
        
        ResponseOrAlertProcessingStart = PaMeter.CreateCounter<int>("dratavo.pa.response_or_alert.processing.start");
        ResponseOrAlertProcessingComplete = PaMeter.CreateCounter<int>("dratavo.pa.response_or_alert.processing.complete");
        ResponseOrAlertProcessingTime = PaMeter.CreateHistogram<double>("dratavo.pa.response_or_alert.processing.time", "ms");
        ResponseOrAlertSendStart = PaMeter.CreateCounter<int>("dratavo.pa.response_or_alert.send.start");
        ResponseOrAlertSerializeTime = PaMeter.CreateHistogram<double>("dratavo.pa.response_or_alert.serialize.time", "ms");
        ResponseOrAlertData = PaMeter.CreateHistogram<long>("dratavo.pa.response_or_alert.data", "bytes");
        
        TransportTimeout = PaMeter.CreateCounter<int>("dratavo.pa.timeout.transport");
        TransactionTimeout = PaMeter.CreateCounter<int>("dratavo.pa.timeout.transaction");
        
        PicJobStarted = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.job_started");
        PicJobCycleRun = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.job_cycle_run");
        PicJobCycleSkipped = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.job_cycle_skipped");
        PicJobFailure = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.job_failure");
        PicJobSearchTriggered = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.pic_search");
        PicJobDiscoveryTriggered = PaMeter.CreateCounter<int>("dratavo.pa.rest.epson_pic.pic_discovery");
    }
    
    /// <summary>
    /// Replaces Instance rather than changing it. References to the old service captured earlier
    /// keep recording under the old tag. Each call creates another meter with the same name.
    /// </summary>
    public static void Initialize(string componentId)
    {
        Instance = new StatisticsService(componentId);
    }

    private Counter<int> RequestProcessingStart { get; set; }

    private Counter<int> RequestProcessingComplete { get; set; }

    private Histogram<double> RequestProcessingTime { get; set; }

    private Histogram<double> RequestDeserializeTime { get; set; }

    private Histogram<long> RequestData { get; set; }

    public void SignalRequestProcessingStart()
    {
        RequestProcessingStart.Add(1);
    }

    public void SignalRequestProcessingComplete()
    {
        RequestProcessingComplete.Add(1);
    }

    public void SignalRequestProcessingTime(double timeMs)
    {
        RequestProcessingTime.Record(timeMs);
    }

    public void SignalRequestDeserializeTime(double timeMs)
    {
        RequestDeserializeTime.Record(timeMs);
    }

    /// <summary>
    /// Records one sample per call, so the histogram's count equals the number of calls and its sum
    /// equals the total bytes.
    /// </summary>
    public void SignalRequestData(long totalBytes)
    {
        RequestData.Record(totalBytes);
    }

    private Counter<int> ApiInstanceRequestStart { get; set; }

    private Counter<int> ApiInstanceRequestComplete { get; set; }

    private UpDownCounter<int> ApiInstanceRequestsActive { get; set; }

    private Histogram<double> ApiInstanceRequestTime { get; set; }

    private Histogram<long> ApiInstanceRequestData { get; set; }

    public void SignalApiInstanceRequestStart()
    {
        // Start and Complete must be paired: each start adds one to the active value, and only the
        // matching complete removes it. Example: three starts and two completes leave the active
        // value at 1, while the start total is 3 and the complete total is 2.
        ApiInstanceRequestStart.Add(1);
        ApiInstanceRequestsActive.Add(1);
    }

    public void SignalApiInstanceRequestComplete()
    {
        ApiInstanceRequestComplete.Add(1);
        ApiInstanceRequestsActive.Add(-1);
    }

    public void SignalApiInstanceRequestTime(double timeMs)
    {
        ApiInstanceRequestTime.Record(timeMs);
    }

    public void SignalApiInstanceRequestDataSent(long totalBytes)
    {
        ApiInstanceRequestData.Record(totalBytes);
    }

    private Counter<int> ResponseOrAlertProcessingStart { get; set; }

    private Counter<int> ResponseOrAlertProcessingComplete { get; set; }

    private Histogram<double> ResponseOrAlertProcessingTime { get; set; }

    private Counter<int> ResponseOrAlertSendStart { get; set; }

    private Histogram<double> ResponseOrAlertSerializeTime { get; set; }

    private Counter<int> TransportTimeout { get; set; }

    private Counter<int> TransactionTimeout { get; set; }
    
    private Counter<int> PicJobStarted { get; set; }
    
    private Counter<int> PicJobCycleRun { get; set; }
    
    private Counter<int> PicJobCycleSkipped { get; set; }
    
    private Counter<int> PicJobFailure { get; set; }
    
    private Counter<int> PicJobSearchTriggered { get; set; }
    
    private Counter<int> PicJobDiscoveryTriggered { get; set; }

    private Histogram<long> ResponseOrAlertData { get; set; }

    /// <summary>
    /// Unlike the other response or alert signals, this one carries no messageType tag, so its
    /// total is not split by type.
    /// </summary>
    public void SignalResponseOrAlertProcessingStart()
    {
        ResponseOrAlertProcessingStart.Add(1);
    }

    public void SignalResponseOrAlertProcessingComplete(PAToMSMessageType messageType)
    {
        ResponseOrAlertProcessingComplete.Add(1, CreateMessageTypeTag(messageType));
    }

    public void SignalResponseOrAlertProcessingTime(double timeMs, PAToMSMessageType messageType)
    {
        ResponseOrAlertProcessingTime.Record(timeMs, CreateMessageTypeTag(messageType));
    }

    public void SignalResponseOrAlertSendStart(PAToMSMessageType messageType)
    {
        ResponseOrAlertSendStart.Add(1, CreateMessageTypeTag(messageType));
    }

    public void SignalResponseOrAlertSerializeTime(double timeMs, PAToMSMessageType messageType)
    {
        ResponseOrAlertSerializeTime.Record(timeMs, CreateMessageTypeTag(messageType));
    }

    /// <summary>
    /// Transport and transaction timeouts are counted on separate counters, and neither carries a
    /// message type.
    /// </summary>
    public void SignalTransportTimeout()
    {
        TransportTimeout.Add(1);
    }

    public void SignalTransactionTimeout()
    {
        TransactionTimeout.Add(1);
    }

    public void SignalResponseOrAlertDataSent(long totalBytes, PAToMSMessageType messageType)
    {
        // Uses the same size-histogram pattern as the request data, but split by messageType so
        // per-type sums can be read.
        ResponseOrAlertData.Record(totalBytes, CreateMessageTypeTag(messageType));
    }
	
	/// <summary>
	/// The enum value itself is the tag value; how it is rendered as text is left to the exporter.
	/// </summary>
	private static KeyValuePair<string, object?> CreateMessageTypeTag(PAToMSMessageType messageType)
	{
		return new KeyValuePair<string, object?>("messageType", messageType);
	}

	/// <summary>
	/// Each PIC job call adds one and carries only the meter-level component tag.
	/// </summary>
	public void SignalPicJobStarted() => PicJobStarted.Add(1);
	public void SignalPicJobCycleRun() => PicJobCycleRun.Add(1);
	public void SignalPicJobCycleSkipped() => PicJobCycleSkipped.Add(1);
	public void SignalPicJobFailure() => PicJobFailure.Add(1);
	public void SignalPicJobSearchTriggered() => PicJobSearchTriggered.Add(1);
	public void SignalPicJobDiscoveryTriggered() => PicJobDiscoveryTriggered.Add(1);
}
