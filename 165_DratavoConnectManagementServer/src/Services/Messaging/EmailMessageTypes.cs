/*
 * Byte-sized categories of outgoing email: common, user feedback and device-related.
 */
namespace Dratavo.Connect.ManagementServer.Services.Messaging;

public enum EmailMessageTypes : byte
{
	Common = 0,

	EmailFeedBack = 1,

	DevicesRelated = 2
}
