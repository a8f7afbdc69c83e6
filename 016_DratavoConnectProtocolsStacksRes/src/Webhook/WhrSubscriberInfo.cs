/*
 * Carries one subscriber's id and access token together with the API id and API instance id they
 * belong to; the constructor fills all four and each stays writable afterwards.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest.Webhook
{
    public class WhrSubscriberInfo
    {
        public WhrSubscriberInfo(string subscriberId, string accessToken, string apiId, string apiInstanceId)
        {
            SubscriberId = subscriberId;
            AccessToken = accessToken;
            ApiId = apiId;
            ApiInstanceId = apiInstanceId;
        }

        public string SubscriberId { get; set; }
        public string AccessToken { get; set; }
        public string ApiId { get; set; }
        public string ApiInstanceId { get; set; }
    }
}
