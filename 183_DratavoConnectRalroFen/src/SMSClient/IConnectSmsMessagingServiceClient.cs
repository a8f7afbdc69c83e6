/*
 * Contract for asynchronously sending one SMS, returning a success flag paired with a message
 * string.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.RalroFen.SMSClient
{
    public interface IConnectSmsMessagingServiceClient
    {
        /// <summary>
        /// Each call carries installation, registration code and product version alongside the
        /// recipient number and body.
        /// </summary>
        Task<(bool isSucessfull, string message)> SendSmsMessageAsync(string installationId, string registrationCode, string productVersion, 
            string recipientPhoneNumber, string messageBody);
    }
}
