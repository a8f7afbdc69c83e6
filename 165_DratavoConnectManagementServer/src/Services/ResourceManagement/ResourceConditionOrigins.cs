/*
 * Sources that register resource conditions, one per queue or outbound channel, used when cleaning
 * conditions by origin.
 */
namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

public enum ResourceConditionOrigins
{
	CommonActionsQueue = 0,
	FsRelatedActionsQueue = 1,
	LimitedConnectivityDevicesActionsQueue = 2,
	DbOperations = 3,
	Emails = 4,
	SlackMessages = 5,
	SmsMessages = 6,
	WorkflowsQueue = 7,
	CertificateGenerationQueue = 8,
	GoogleCloudPubSubQueue = 9
}
