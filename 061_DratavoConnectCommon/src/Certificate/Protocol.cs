/*
 * The protocols or channels that certificates are associated with, numbered from zero.
 */
namespace Dratavo.Connect.Common.Certificate;

public enum Protocol
{
	Ssl,
	Http,
	Websocket,
	Mqtt,
	MsCluster,
	FsApiToken,
	MsApiToken
}
