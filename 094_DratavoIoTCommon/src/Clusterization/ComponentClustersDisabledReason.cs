/*
 * Combinable bit flags, for example DatabaseNotAccessible | CertificatesMismatch = 0x06; AllOk,
 * which is zero, means no flag is set.
 */
namespace Dratavo.IoT.Common.Clusterization;

[Flags]
public enum ComponentClustersDisabledReason : long
{
	AllOk = 0,
	ProductVersionMismatch = 0x01,
	DatabaseNotAccessible = 0x02,
	CertificatesMismatch = 0x04,
	ComponentsMismatch = 0x08,
}
