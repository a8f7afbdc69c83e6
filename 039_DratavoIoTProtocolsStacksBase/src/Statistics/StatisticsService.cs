/*
 * Publishes component-wide metrics through one System.Diagnostics.Metrics meter, and each Signal
 * method forwards one event or measurement to a counter, up-down counter or histogram built up
 * front in the constructor. Callers reach it through the static Instance, which starts
 * unidentified and is swapped by Initialize once the component ID is known. Response and alert
 * metrics carry a messageType tag so listeners can split them per message type. The other
 * instruments have no per-measurement tags.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Metrics;

namespace Dratavo.IoT.Protocols.Stacks.Base.Statistics
{
  /// <summary>
  /// One object serves both interfaces, so general request statistics and PIC job telemetry share
  /// the same meter and ID tag.
  /// </summary>
  public class StatisticsService : IStatisticsService, IPicTelemetryService
  {
    /// <summary>
    /// Starts as an instance built with a null component ID, so anything signalled before
    /// Initialize lands on a meter tagged "N/A". The private setter means only Initialize can
    /// replace it.
    /// </summary>
    public static IStatisticsService Instance { get; private set; } = new StatisticsService(componentId: null);

    /// <summary>
    /// Name that listeners and exporters select on; every instrument below is created under this
    /// meter.
    /// </summary>
    public const string PaMeterName = "dratavo.pa";

    /// <summary>
    /// Private, so instances come only from the Instance initializer and from Initialize.
    /// </summary>
    private StatisticsService(string? componentId)
    {
      // The ID tag is set on the meter itself rather than on each measurement, and a null ID
      // becomes "N/A".
      MeterOptions options = new(PaMeterName)
      {
        Version = "1.0.0",
        Tags = [new KeyValuePair<string, object?>("dratavo.pa.id", componentId ?? "N/A")]
      };

      PaMeter = new Meter(options);

      RequestProcessingStart = PaMeter.CreateCounter<int>("dratavo.pa.request.processing.start");
      RequestProcessingComplete = PaMeter.CreateCounter<int>("dratavo.pa.request.processing.complete");

      // Units are metadata for exporters only; the value is recorded exactly as passed, so callers
      // must already supply milliseconds.
      RequestProcessingTime = PaMeter.CreateHistogram<double>("dratavo.pa.request.processing.time", "ms");

      RequestDeserializeTime = PaMeter.CreateHistogram<double>("dratavo.pa.request.deserialize.time", "ms");

      // Byte sizes are long so payloads beyond the int range record without overflow.
      RequestData = PaMeter.CreateHistogram<long>("dratavo.pa.request.data", "bytes");

      ApiInstanceRequestStart = PaMeter.CreateCounter<int>("dratavo.pa.instance.request.start");
      ApiInstanceRequestComplete = PaMeter.CreateCounter<int>("dratavo.pa.instance.request.complete");
      // Up-down counter, so it can decrease: it tracks requests currently in flight rather than a
      // running total.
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
    /// Initializes the static instance with a PA ID. This must be called once when PA is started.
    /// </summary>
    /// <param name="componentId">The PA ID.</param>
    public static void Initialize(string componentId)
    {
      // Builds a fresh service and meter. Any reference to the old Instance that a caller kept
      // keeps recording to the old meter with its old tag.
      Instance = new StatisticsService(componentId);
    }

    /// <summary>
    /// Owns every instrument below. Subclasses can read it, but only the constructor assigns it.
    /// </summary>
    protected Meter PaMeter { get; private set; }

    #region Request Processing Metrics

    private Counter<int> RequestProcessingStart { get; set; }
    private Counter<int> RequestProcessingComplete { get; set; }

    private Histogram<double> RequestProcessingTime { get; set; }
    private Histogram<double> RequestDeserializeTime { get; set; }

    private Histogram<long> RequestData { get; set; }

    #region Public Methods

    /// <summary>
    /// Adds one per request entering processing; the gap to the complete counter shows requests
    /// that started but never finished.
    /// </summary>
    public void SignalRequestProcessingStart()
    {
      RequestProcessingStart.Add(1);
    }

    public void SignalRequestProcessingComplete()
    {
      RequestProcessingComplete.Add(1);
    }

    /// <summary>
    /// Records one sample per call and the histogram builds the distribution, so pass a single
    /// request's duration, not an accumulated total.
    /// </summary>
    public void SignalRequestProcessingTime(double timeMs)
    {
      RequestProcessingTime.Record(timeMs);
    }

    public void SignalRequestDeserializeTime(double timeMs)
    {
      RequestDeserializeTime.Record(timeMs);
    }

    public void SignalRequestData(long totalBytes)
    {
      RequestData.Record(totalBytes);
    }

    #endregion Public Methods

    #endregion Request Processing Metrics

    #region API Instance Performance Metrics

    private Counter<int> ApiInstanceRequestStart { get; set; }
    private Counter<int> ApiInstanceRequestComplete { get; set; }
    private UpDownCounter<int> ApiInstanceRequestsActive { get; set; }

    private Histogram<double> ApiInstanceRequestTime { get; set; }

    private Histogram<long> ApiInstanceRequestData { get; set; }

    #region Public Methods

    /// <summary>
    /// Raises both the cumulative start total and the active count. Each call needs one matching
    /// SignalApiInstanceRequestComplete: 3 starts and 1 complete leave the active count at 2, and a
    /// missed complete keeps it raised for good.
    /// </summary>
    public void SignalApiInstanceRequestStart()
    {
      ApiInstanceRequestStart.Add(1);
      ApiInstanceRequestsActive.Add(1);
    }

    /// <summary>
    /// Adds to the completed total and takes one off the active count. Calling it without a
    /// matching start pushes the active count below the true number in flight.
    /// </summary>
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

    #endregion Public Methods

    #endregion API Instance Performance Metrics

    #region Performance Monitoring Metrics

    private Counter<int> ResponseOrAlertProcessingStart { get; set; }
    private Counter<int> ResponseOrAlertProcessingComplete { get; set; }

    public void SignalResponseOrAlertProcessingStart()
    {
      // Unlike the completion, time and send metrics, this start counter has no message type tag,
      // so starts cannot be split per type.
      ResponseOrAlertProcessingStart.Add(1);
    }

    public void SignalResponseOrAlertProcessingComplete(PAToMSMessageType messageType)
    {
      // Tagging with the message type means each distinct type value forms its own series under
      // this counter.
      ResponseOrAlertProcessingComplete.Add(1, CreateMessageTypeTag(messageType));
    }

    private Histogram<double> ResponseOrAlertProcessingTime { get; set; }

    public void SignalResponseOrAlertProcessingTime(double timeMs, PAToMSMessageType messageType)
    {
      ResponseOrAlertProcessingTime.Record(timeMs, CreateMessageTypeTag(messageType));
    }

    private Counter<int> ResponseOrAlertSendStart { get; set; }

    public void SignalResponseOrAlertSendStart(PAToMSMessageType messageType)
    {
      ResponseOrAlertSendStart.Add(1, CreateMessageTypeTag(messageType));
    }

    private Histogram<double> ResponseOrAlertSerializeTime { get; set; }

    public void SignalResponseOrAlertSerializeTime(double timeMs, PAToMSMessageType messageType)
    {
      ResponseOrAlertSerializeTime.Record(timeMs, CreateMessageTypeTag(messageType));
    }

    private Counter<int> TransportTimeout { get; set; }
    private Counter<int> TransactionTimeout { get; set; }

    /// <summary>
    /// Transport and transaction timeouts go to separate counters so the two causes can be told
    /// apart; neither carries a message type.
    /// </summary>
    public void SignalTransportTimeout()
    {
      TransportTimeout.Add(1);
    }

    public void SignalTransactionTimeout()
    {
      TransactionTimeout.Add(1);
    }

    private Histogram<long> ResponseOrAlertData { get; set; }

    public void SignalResponseOrAlertDataSent(long totalBytes, PAToMSMessageType messageType)
    {
      ResponseOrAlertData.Record(totalBytes, CreateMessageTypeTag(messageType));
    }

    #endregion Performance Monitoring Metrics

    #region PIC Metrics

    private Counter<int> PicJobStarted { get; set; }
    private Counter<int> PicJobCycleRun { get; set; }
    private Counter<int> PicJobCycleSkipped { get; set; }
    private Counter<int> PicJobFailure { get; set; }
    private Counter<int> PicJobSearchTriggered { get; set; }
    private Counter<int> PicJobDiscoveryTriggered { get; set; }

    public void SignalPicJobStarted()
    {
      // Each PIC signal adds one to its own counter with no job or device identity attached, so
      // counts are per component only.
      PicJobStarted.Add(1);
    }

    public void SignalPicJobCycleRun()
    {
      PicJobCycleRun.Add(1);
    }

    /// <summary>
    /// Comparing skipped with run cycles gives the share of job cycles that did not execute.
    /// </summary>
    public void SignalPicJobCycleSkipped()
    {
      PicJobCycleSkipped.Add(1);
    }

    public void SignalPicJobFailure()
    {
      PicJobFailure.Add(1);
    }

    public void SignalPicJobSearchTriggered()
    {
      PicJobSearchTriggered.Add(1);
    }

    public void SignalPicJobDiscoveryTriggered()
    {
      // Like the search signal, this only counts triggers; it records nothing about whether
      // discovery found anything.
      PicJobDiscoveryTriggered.Add(1);
    }

    /* NOTE: Histograms do not support time series memory model like cumulative counters, so we use UpDownCounters for active counts.
     * This does mean there is no min, max, average, standard deviation, etc. metrics for active counts of these (e.g. requests, connections, etc).
     * If this information is needed, potential alternative solutions include:
     *  - Setting up Prometheus to sample these UpDownCounters and metricize them with a Histogram.
     *  - Manually metricizing it with a Histogram via exposing a continuously sampled value (e.g. a getter that returns the current queue length,
     *    where an internal process periodically samples the queue length and stores it in a field) as an observable meter.
     */

    #endregion PIC Metrics

    #region Helpers

    private static KeyValuePair<string, object?> CreateMessageTypeTag(PAToMSMessageType messageType) => new("messageType", messageType);

    #endregion Helpers
  }
}
