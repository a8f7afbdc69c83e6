namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// The numbers match the GeneralName tag values, so they must stay as they are.
/// </summary>
public enum Asn1TagValue
{
	// see https://www.ietf.org/rfc/rfc2459.txt section 4.2.1.7 for the details of general_name enum in ASN tags
	OtherName = 0,
	Rfc822Name = 1,
	DnsName = 2,
	X400Address = 3,
	DirectoryName = 4,
	EdiPartyName = 5,
	Uri = 6,
	IPAddress = 7,
	RegisteredId = 8
}
