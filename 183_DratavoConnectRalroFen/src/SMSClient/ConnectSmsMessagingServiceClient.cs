namespace Dratavo.Connect.RalroFen.SMSClient;

using System;
using System.Reflection;
using System.Threading.Tasks;

using Serilog;

/// <summary>
/// Sends SMS messages via the MessagingService.
/// </summary>
public class ConnectSmsMessagingServiceClient : IConnectSmsMessagingServiceClient
{
    /// <summary>
    /// Logger carries this class as its source context, so log entries can be filtered per client.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType!);
    private readonly MessagingService.MessagingServiceClient messagingServiceClient;

    public ConnectSmsMessagingServiceClient()
    {
        // The endpoint is picked by its configuration name, so the binding and address come from
        // the generated client settings rather than from the caller.
        this.messagingServiceClient = new MessagingService.MessagingServiceClient(MessagingService.MessagingServiceClient.EndpointConfiguration.BasicHttpBinding_IMessagingService);
    }

    /// <inheritdoc />
    public async Task<(bool isSucessfull, string message)> SendSmsMessageAsync(string installationId,
        string registrationCode, string productVersion, string recipientPhoneNumber, string messageBody)
    {
        // The request is built before the try block, so any exception thrown while building it
        // reaches the caller instead of being turned into a failure tuple.
        var messageRequest = BuildPublishMessagesRequest(installationId, registrationCode, productVersion,
            recipientPhoneNumber, messageBody);

        Log.Information("Sending SMS request to MessagingService");
        try
        {
            var response = await this.messagingServiceClient.PublishMessagesAsync(messageRequest).ConfigureAwait(false);
            // An empty results array falls through and is reported as success. Only the first
            // result is checked, because the request carries a single recipient.
            if (response.results.Length != 0)
            {
                var result = response.results[0];
                if (result.ErrorCode != MessagingService.ProblemType.Ok)
                {
                    Log.Error(
                        "Error sending SMS via MessagingService: {ResultErrorMessage}",
                        result.ErrorMessage);
                    // The service's own error text goes back to the caller as the status message.
                    return (false, result.ErrorMessage);
                }
            }
        }
        catch (Exception ex)
        {
            // Any transport or service exception is logged and turned into a generic failure, so
            // callers never see the exception itself.
            Log.Error(ex, "Error sending SMS to via MessagingService");
            return (false, "Error communicating with MessagingService");
        }

        Log.Information("Successfully sent message to the MessagingService");
        return (true, "Message queued successfully");
    }

    /// <summary>
    /// Version, installation and registration data travel with every message.
    /// </summary>
    private static MessagingService.PublishMessagesRequest BuildPublishMessagesRequest(string installationId,
        string registrationCode,
        string versionCode,
        string recipientPhoneNumber, string messageBody)
    {
        return new MessagingService.PublishMessagesRequest
        {
            data = new MessagingService.MessageInputData
            {
                InstallationData = new MessagingService.McInstallationData
                {
                    InstallationId = installationId,
                    RegistrationCode = registrationCode,
                    ProductVersion = versionCode
                },
                Message = new MessagingService.DeviceMessagePack
                {
                    ServiceType = MessagingService.ServiceType.Sms,
                    DeviceIdent = new[]
                    {
                        new MessagingService.DeviceIdentifier
                        {
                            Type = MessagingService.DeviceFamily.Invalid,
                            Identifier = recipientPhoneNumber
                        }
                    },
                    Message = new MessagingService.DeviceMessage
                    {
                        Type = MessagingService.MessageType.Text,
                        Data = messageBody
                    }
                }
            }
        };
    }
}
