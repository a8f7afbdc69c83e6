/*
 * Holds the API, API instance and access token of one subscriber.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest;

public class SubscriberInfo
{
    public string? ApiId { get; set; }

    public string? ApiInstanceId { get; set; }

    public string? AccessToken { get; set; }
}
