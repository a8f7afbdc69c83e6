/*
 * Context tag numbers of the GeneralName choices in X.509 alternative names.
 */
namespace Dratavo.IoT.Common.Certificate;

public enum Asn1TagValue
{
	OtherName = 0,
	Rfc822Name = 1,
	DnsName = 2,
	X400Address = 3,
	DirectoryName = 4,
	EdiPartyName = 5,
	Uri = 6,
	IPAddress = 7,
	RegisteredId = 8,
}
