/*
 * Wraps a Google Cloud Pub/Sub publisher client that sends raw bytes or UTF-8 text to a topic
 * chosen by event type. A nested factory parses a service account key into a credential and builds
 * the client, which can be sent to an emulator. It also maps each event type to a topic name
 * paired with its own publish flag. TestCredentialsAndPermissionsAsync checks the IAM publish
 * permission on every topic, then checks whether each topic exists and sets its flag. PublishAsync
 * refuses topics whose flag is off and clears a flag itself when the service answers NotFound;
 * both public paths catch exceptions and return them as Result values.
 */
using System.Reflection;
using System.Text;
using Google.Api.Gax;
using Google.Api.Gax.Grpc;
using Google.Api.Gax.ResourceNames;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Iam.V1;
using Google.Cloud.PubSub.V1;
using Grpc.Core;
using Google.Protobuf;
using Serilog;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.GoogleCloud;

public class GoogleCloudPubSubModule : IGoogleCloudPubSubModule
{
    /// <summary>
    /// The same string is both requested in the IAM check and looked for in its response, so the
    /// two always match.
    /// </summary>
    private const string GoogleCloudPublishPermissionName = "pubsub.topics.publish";

    private GoogleCloudPubSubModule()
    {
    }

    private GoogleCredential GoogleCredential { get; init; } = null!;
    
    private ProjectName ProjectName { get; init; } = null!;
    
    /// <summary>
    /// Filled once by the factory; an event type missing from it makes the indexer in PublishAsync
    /// throw, which is turned into a failed Result.
    /// </summary>
    private Dictionary<string, TopicNameInfo>  TopicNamesByEventType {get; init; } = null!;
    
    private PublisherServiceApiClient PublishClient { get; init; } = null!;
    
    private ILogger? ExternalLogger { get; init; }
    
    /// <summary>
    /// Prefers the caller's logger and falls back to the class-wide static one.
    /// </summary>
    private ILogger Log => ExternalLogger ?? StaticLogger;
    
    /// <inheritdoc cref="IGoogleCloudPubSubModule.TestCredentialsAndPermissionsAsync" />
    public async Task<Result> TestCredentialsAndPermissionsAsync()
    {
        Result result;

        try
        {
            // The permission check throws on any problem, so when it fails the existence check
            // below does not run and no topic flag is refreshed.
            await TestPublishPermissionAsync()
                .ConfigureAwait(false);

            await CheckIfTopicsExistAsync()
                .ConfigureAwait(false);

            result = Result.Success();
        }
        catch (Exception e)
        {
            Log.Error("Invalid Google Cloud pub/sub credentials: {0}", e.Message);
            result = Result.Failure(e);
        }

        return result;
    }

    /// <inheritdoc cref="IGoogleCloudPubSubModule.PublishAsync(string,string)" />
    public async Task<Result> PublishAsync(string eventType, string message)
    {
        Result result;
        
        try
        {
            // A null message makes GetBytes throw ArgumentNullException, which the catch below
            // returns as a failure.
            var messageBytes = System.Text.Encoding.UTF8.GetBytes(message);

            result = await PublishAsync(eventType, messageBytes)
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // This should not really ever happen, but just in case
            result = Result.Failure(e);
        }

        return result;
    }

    /// <inheritdoc cref="IGoogleCloudPubSubModule.PublishAsync(string,byte[])" />
   public async Task<Result> PublishAsync(string eventType, byte[] message) 
    {
        Result result;

        TopicName? topicName = null;
        
        try 
        {
            // An unknown or null event type throws here, before topicName is set, so the outer
            // handler logs the topic as "<unknown>".
            var topicNameInfo = TopicNamesByEventType[eventType];

            topicName = topicNameInfo.TopicName;

            // A disabled topic fails without any call to the service; only CheckIfTopicsExistAsync
            // turns the flag back on.
            if (topicNameInfo.IsPublishingAllowed == false)
            {
                var errorMessage = $"Unable to publish message to topic {topicName}, event type {eventType}: Topic has been flagged as not found, and will be re-checked with the next permission check event";
                Log.Error(errorMessage);
                result = Result.Failure(errorMessage);
                
                return result;
            }
            
            // CopyFrom copies the bytes, so the caller changing its array after this point does
            // not alter the message.
            var pubsubMessage = new PubsubMessage
            {
                Data = ByteString.CopyFrom(message)
            };

            var publishRequest = new PublishRequest
            {
                TopicAsTopicName = topicName,
            };
            
            // Each request carries exactly one message.
            publishRequest.Messages.Add(pubsubMessage);
            
            try
            {
                Log.Debug("Publishing message of size {0} to topic {1}", pubsubMessage.Data.Length, topicName);
                
                await PublishClient.PublishAsync(publishRequest)
                    .ConfigureAwait(false);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.NotFound)
            {
                // Only NotFound is handled here; every other RPC error reaches the outer catch and
                // leaves the flag as it was.
                var errorMessage = $"Topic {topicName} was not found when publishing message";
                Log.Error(errorMessage);
                
                // Clearing the flag makes later publishes to this topic fail fast until the next
                // existence check.
                topicNameInfo.IsPublishingAllowed.SetValue(false);
                
                result = Result.Failure(errorMessage);
                return result;
            }
            
            Log.Debug("Successfully published message of size {0} to topic {1}", pubsubMessage.Data.Length, topicName);
            result = Result.Success();
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to publish to topic {0}, event type {1}", topicName?.ToString() ?? "<unknown>", eventType);
            result = Result.Failure(e);
        }
        
        return result;
    }
    
    /// <summary>
    /// Asks IAM, topic by topic, which of the requested permissions the caller holds. Errors are
    /// gathered rather than stopping at the first, then thrown as one InvalidOperationException.
    /// For example, with three topics where one lacks the permission and one call fails, the
    /// message joins two entries.
    /// </summary>
    private async Task TestPublishPermissionAsync()
    {
        var permissionCheckErrors = new List<string>(0);

        foreach (var topicName in TopicNamesByEventType.Values)
        {
            try
            {
                // https://cloud.google.com/pubsub/docs/access-control
                var permissionsRequest = new TestIamPermissionsRequest()
                {
                    Permissions = { GoogleCloudPublishPermissionName },
                    ResourceAsResourceName = topicName.TopicName
                };

                var permissionResponse = await PublishClient.IAMPolicyClient.TestIamPermissionsAsync(permissionsRequest)
                    .ConfigureAwait(false);
                
                // A null response or a null permission list counts as not granted.
                if (permissionResponse?.Permissions == null || !permissionResponse.Permissions.Contains(GoogleCloudPublishPermissionName))
                {
                    permissionCheckErrors.Add($"Publishing permission {GoogleCloudPublishPermissionName} has not been granted for topic {topicName.TopicName}");
                }
            }
            catch (Exception e)
            {
                permissionCheckErrors.Add($"Unable to verify permission for topic {topicName.TopicName}: {e.Message}");
            }
        }

        if (permissionCheckErrors.Count > 0)
        {
            throw new InvalidOperationException($"Publishing permission check failed with errors: {string.Join(", ", permissionCheckErrors)}");
        }
    }

    /// <summary>
    /// Runs GetTopic for every configured topic and records on each one whether publishing stays
    /// allowed; it logs problems but never throws.
    /// </summary>
    private async Task CheckIfTopicsExistAsync()
    {
        var topicsNotFound = new List<TopicName>(0);
        
        foreach (var configuredTopic in TopicNamesByEventType.Values)
        {
            // Starts as allowed, so only a definite NotFound disables the topic.
            var publishingEnabled = true;
            
            try
            {
                await PublishClient
                    .GetTopicAsync(configuredTopic.TopicName)
                    .ConfigureAwait(false);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.NotFound)
            {
                publishingEnabled = false;

                topicsNotFound.Add(configuredTopic.TopicName);
            }
            catch (RpcException e) when (e.StatusCode == StatusCode.PermissionDenied)
            {
                // We don't have access to read the topic, so whether it exists cannot be determined here. This is not an error,
                // because some users might have the publish permission defined without the permission to read topics, so
                // publishing to the topic stays allowed.
                //
                // Also, this error must be handled prior to the generic error handler, because RpcException is a generic exception.
            }
            catch (Exception e)
            {
                // This should not happen, really...
                Log.Warning(e, "Exception when checking if topic {0} exists", configuredTopic.TopicName);
            }

            // Written for every topic on each run, which also re-enables topics that PublishAsync
            // disabled after a NotFound.
            configuredTopic.IsPublishingAllowed.SetValue(publishingEnabled);
        }

        if (topicsNotFound.Count > 0)
        {
            // Missing topics are logged only at debug level and do not fail the credential test.
            Log.Debug("Some Google Cloud topics were not found during topic check: {0}", string.Join(", ", topicsNotFound));
        }
    }
    
    /// <summary>
    /// GetCurrentMethod runs in the static initializer, so DeclaringType resolves to this class and
    /// gives the logger its source context.
    /// </summary>
    private static readonly ILogger StaticLogger = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
    
    /// <summary>
    /// Pairs a resolved topic name with the flag that PublishAsync reads and that the NotFound
    /// handling and the existence check write.
    /// </summary>
    private record struct TopicNameInfo(TopicName TopicName, InterlockedToggle IsPublishingAllowed);
    
    
    /// <summary>
    /// Nested so that it can call the private constructor; instances of the module are only created
    /// here.
    /// </summary>
    public class GoogleCloudPubSubModuleFactory : IGoogleCloudPubSubModuleFactory
    {
        /// <inheritdoc cref="IGoogleCloudPubSubModuleFactory.CreateFromServiceAccountKeyAsync" />
        public async Task<IGoogleCloudPubSubModule> CreateFromServiceAccountKeyAsync(string serviceAccountKeyJson, string projectId, Dictionary<string, string> topicsByEventType, ILogger? externalLogger = null)
        {
            // Invalid key JSON throws out of this method; the factory does not catch it.
            var googleCredential = GoogleCredential.FromJson(serviceAccountKeyJson);
            var projectName = new ProjectName(projectId);

            // Every topic id is placed under the same project, so projectId "p" with entry
            // {"orders": "o1"} yields projects/p/topics/o1 for event type "orders"; each entry
            // gets its own new flag.
            var topicNamesByEventType = topicsByEventType
                .ToDictionary(kvp => kvp.Key, kvp => new TopicNameInfo(new (projectId, kvp.Value), new()));

            var publishClientTask = new PublisherServiceApiClientBuilder
            {
                Credential = googleCredential,
                // PUBSUB_EMULATOR_HOST, when set, sends the calls to that emulator (plain text, no credential).
                EmulatorDetection = EmulatorDetection.EmulatorOrProduction
            }.BuildAsync()!;

            var publishClient = (await publishClientTask.ConfigureAwait(false))!;
            
            // The init-only properties are set once here and not changed afterwards; only the
            // flags inside the map change later.
            return new GoogleCloudPubSubModule
            {
                GoogleCredential = googleCredential,
                ProjectName = projectName,
                TopicNamesByEventType = topicNamesByEventType,
                PublishClient = publishClient,
                ExternalLogger = externalLogger,
            };
        }
    }
}
