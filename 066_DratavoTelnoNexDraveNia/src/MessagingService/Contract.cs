/*
 * WCF messaging contract that publishes messages and returns a string plus an array of publish
 * results, alongside enumerations of service and message types.
 */
using System;
using System.ServiceModel;
using Dratavo.TelnoNex.DraveNia.Common;

namespace Dratavo.TelnoNex.DraveNia.MessagingService
{
	[ServiceContract(Namespace = "http://dratavo.net/service/mcactivation/messaging")]
	public interface IMessagingService: IDisposable, IStateCheckable
	{
		[OperationContract]
		[FaultContract(typeof(ServerError))]
		string PublishMessages(MessageInputData data,out PublishMessageResult[] results);
	}

    /// <summary>
    /// Numbers follow declaration order, so adding a member anywhere but the end changes the
    /// numbers of later ones.
    /// </summary>
    public enum ServiceType
    {
        C2Dm,
        Sms,
        Apns,
        ApnsProd,
        ApnsTest,
        Gcm,
        ApnsProdEnterprise,
        ApnsTestEnterprise,
        ApnsTestDevelopment,
        Mpns,
        ApnsProdMac,
        ApnsTestMac,
        Fcm
    }

    public enum MessageType
    {
        Text,
        Wakeup,
        Background
    }
}
