using System.Net.Http;
using System.Security.Authentication;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;

namespace Dratavo.IoT.Protocols.Stacks.Rest;

/// <summary>
///     Additional API information related to device REST API.
/// </summary>
public class SubscriberInfo
{
    /// <summary>
    ///     Gets or sets the ID of an API for Protocol Assistant translation.
    /// </summary>
    /// <value>
    ///     A string containing the GUID of an API used for Protocol Assistant translation.
    /// </value>
    public string ApiId { get; set; }

    /// <summary>
    ///     Gets or sets the API Instance ID.
    /// </summary>
    /// <value>
    ///     A string containing the API instance ID used by the message server client.
    /// </value>
    public string ApiInstanceId { get; set; }

    /// <summary>
    ///     Gets or sets the Access Token.
    /// </summary>
    /// <value>
    ///     A string containing the Access Token of the subscription.
    /// </value>
    public string AccessToken { get; set; }
}
