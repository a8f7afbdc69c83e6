namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// The kinds of certificate. Member names keep their mixed casing, which shows up in any text form.
/// </summary>
public enum CertificateType
{
	root,
	client,
	server,
	ForTransfer,
	External,
}
