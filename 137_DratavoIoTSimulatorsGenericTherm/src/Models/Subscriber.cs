/*
 * Holds an access token and a subscriber UUID as plain strings, with no JSON helpers of its own.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public class Subscriber
    {
        public string AccessToken { get; set; }

        public string SubscriberUuid { get; set; }
    }
}
