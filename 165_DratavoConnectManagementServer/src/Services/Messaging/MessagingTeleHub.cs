/*
 * Counts messaging outcomes for SMS, email and Slack, both successful sends and failures, as
 * telemetry counters grouped under one hub. The counters are created only in OnActivate, so the
 * fields stay null until activation has run. Calling a Count method before then would dereference
 * a null tracker. After activation, each Count method adds one to exactly one counter.
 */
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ManagementServer.Services.Messaging;

public class MessagingTeleHub : TelemetryHub
{
    /// <summary>
    /// Id returns this constant, so other code can name the hub by this string without holding an
    /// instance.
    /// </summary>
    public const string HubId = "Messaging";

    private ICounterMetricTracker smsSentFailed;
    private ICounterMetricTracker smsSent;
    private ICounterMetricTracker smsEmailsNotificationsSent;
    private ICounterMetricTracker emailSentFailed;
    private ICounterMetricTracker emailSent;

    private ICounterMetricTracker slackSentFailed;
    private ICounterMetricTracker slackSent;
    private ICounterMetricTracker slackFilesUploaded;

    public override string Id => HubId;

    /// <summary>
    /// Each tracker is built here under its own metric name, and every one is of the plain counter
    /// type.
    /// </summary>
    protected override void OnActivate()
    {
        smsSentFailed = BuildSimpleCounterMetric("SmsSentFailed", MetricsTypes.Counter);
        smsSent = BuildSimpleCounterMetric("SmsSent", MetricsTypes.Counter);
        smsEmailsNotificationsSent = BuildSimpleCounterMetric("SmsEmailsNotificationsSent", MetricsTypes.Counter);
        emailSent = BuildSimpleCounterMetric("EmailSent", MetricsTypes.Counter);
        emailSentFailed = BuildSimpleCounterMetric("EmailSentFailed", MetricsTypes.Counter);

        slackSentFailed = BuildSimpleCounterMetric("SlackSentFailed", MetricsTypes.Counter);
        slackSent = BuildSimpleCounterMetric("SlackSent", MetricsTypes.Counter);
        slackFilesUploaded = BuildSimpleCounterMetric("SlackFilesUploaded", MetricsTypes.Counter);
    }

    public void CountSmsSentFailed()
    {
        smsSentFailed.Increment();
    }

    public void CountSmsSent()
    {
        smsSent.Increment();
    }

    public void CountSmsEmailsNotificationsSent()
    {
        smsEmailsNotificationsSent.Increment();
    }

    public void CountEmailSentFailed()
    {
        emailSentFailed.Increment();
    }

    public void CountEmailSent()
    {
        emailSent.Increment();
    }

    public void CountSlackSentFailed()
    {
        slackSentFailed.Increment();
    }

    public void CountSlackSent()
    {
        slackSent.Increment();
    }

    public void CountSlackFilesUploaded()
    {
        slackFilesUploaded.Increment();
    }
}
