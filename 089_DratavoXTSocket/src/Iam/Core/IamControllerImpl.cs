using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Iam.Collectors;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Transform.Enums;
using IamType = Dratavo.XTSocket.Iam.Model.IAM;

namespace Dratavo.XTSocket.Iam.Core;

/// <summary>
/// IAM Controller implementation for Linux platform.
/// Manages lifecycle of IAM features and event subscriptions.
/// </summary>
internal class IamControllerImpl : IIamController
{
    private readonly IamFactory iamFactory;
    private readonly ITransmitter transmitter;
    private readonly EventDispatcher eventDispatcher;
    private readonly ILogger<IamControllerImpl> logger;

    /// <summary>
    /// Constructor with dependency injection
    /// </summary>
    public IamControllerImpl(IamFactory iamFactory, ITransmitter transmitter, EventDispatcher eventDispatcher, ILogger<IamControllerImpl>? logger = null)
    {
        this.iamFactory = iamFactory;
        this.transmitter = transmitter;
        this.eventDispatcher = eventDispatcher;
        this.logger = logger ?? NullLogger<IamControllerImpl>.Instance;
    }

    /// <summary>
    /// Start monitoring an IAM feature.
    /// Subscribe to event dispatcher and start collector.
    /// </summary>
    public async void Start(IamType iam)
    {
        // Only event features are started here; polling features go through Collect instead.
        if (!iam.IsEvent())
        {
            logger.LogDebug("IAM feature {IamType} is not an event", iam.GetKey());
            return;
        }

        try
        {
            // Subscribes before the collector starts so the first events are not missed. If
            // starting fails, the subscription is undone in the catch.
            eventDispatcher.Subscribe(iam, OnCollectorResult);
            logger.LogDebug("{IamType} event subscribed", iam.GetKey());
            
            var collector = iamFactory.GetCollector(iam);
            await collector.Start(iam).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to start IAM feature: {IamType}", iam.GetKey());
            eventDispatcher.Unsubscribe(iam, OnCollectorResult);
        }
    }

    /// <summary>
    /// Collect polling IAM data from the specified feature.
    /// </summary>
    public CollectorResult Collect(IamType iam)
    {
        if (iam.IsEvent())
        {
            logger.LogDebug("IAM feature {IamType} is an event, cannot collect data", iam.GetKey());
            return new CollectorResult.Failure("Cannot collect data for event IAM type");
        }

        var collector = iamFactory.GetCollector(iam);
        // A collector that returns null for this type is reported as a failure, not as null.
        return collector.Collect(iam) ?? new CollectorResult.Failure("Invalid IAM type");
    }

    /// <summary>
    /// Stop monitoring an IAM feature.
    /// Unsubscribe from event dispatcher and stop collector.
    /// </summary>
    public async void Stop(IamType iam)
    {
        if (!iam.IsEvent())
        {
            logger.LogDebug("IAM feature {IamType} is not an event", iam.GetKey());
            return;
        }

        try
        {
            var collector = iamFactory.GetCollector(iam);
            await collector.Stop(iam).ConfigureAwait(false);
            // Unsubscribes only after the collector stops. If Stop throws, the subscription stays
            // in place.
            eventDispatcher.Unsubscribe(iam, OnCollectorResult);
            logger.LogDebug("{IamType} event unsubscribed", iam.GetKey());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to stop IAM feature: {IamType}", iam.GetKey());
        }
    }

    /// <summary>
    /// Handle event from EventDispatcher.
    /// </summary>
    private Action<CollectorResult.Data> OnCollectorResult
    {
        // Each get returns a new lambda. The dispatcher's set only holds one entry per topic if
        // these delegates compare equal.
        get { return data =>
        {
            var output = EventProcessor.Process(data);
            
            // Null means the data had no handled shape, so nothing is sent.
            if (output == null)
            {
                logger.LogDebug("Invalid Event data received for IAM type: {IamType}", data.type.GetKey());
                return;
            }

            transmitter.SendEvent(data.type.GetKey(), output);
        }; }
    }

    /// <summary>
    /// Check if a feature type name is valid
    /// </summary>
    public bool IsValidIamType(string type)
    {
        // Compares against the GetKey() string of every IamType value, so the check is
        // case-sensitive.
        return Enum.GetValues(typeof(IamType)).Cast<IamType>().Select(t => t.GetKey()).Contains(type);
    }

    /// <summary>
    /// Get IamType enum by its key/name
    /// </summary>
    public IamType GetIamTypeByKey(string key)
    {
        // An unknown key yields default(IamType); callers check IsValidIamType first.
        return Enum.GetValues(typeof(IamType)).Cast<IamType>().FirstOrDefault(t => t.GetKey() == key);
    }
}
