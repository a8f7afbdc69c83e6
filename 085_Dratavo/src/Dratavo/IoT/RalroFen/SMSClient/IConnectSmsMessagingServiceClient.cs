/*
 * Contract for sending one SMS message on behalf of a registered installation.
 */
using System.ServiceModel;
using MessagingService;
using SMSClient = Dratavo.IoT.RalroFen.SMSClient;

namespace Dratavo.IoT.RalroFen.SMSClient;

public interface IConnectSmsMessagingServiceClient
{
    /// <summary>
    /// The result pairs a success flag with a service ID string.
    /// </summary>
    Task<(bool success, string serviceId)> SendSmsMessageAsync(string installationId, string registrationCode, string productVersion, string recipientPhoneNumber, string messageBody);
}
