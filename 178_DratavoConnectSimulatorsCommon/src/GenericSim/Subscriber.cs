/*
 * Holds a subscriber's access token and identifier as two settable, unvalidated strings.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim;

public class Subscriber
{
	public string AccessToken {set;get;}

	public string SubscriberUuid {set;get;}

}
