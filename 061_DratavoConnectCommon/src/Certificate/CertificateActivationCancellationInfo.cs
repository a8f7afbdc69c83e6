/*
 * Carries a certificate thumbprint, its root's thumbprint, a timeout in milliseconds and two
 * component values. Both component enums are written to JSON as their names, not as numbers.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Certificate;

public class CertificateActivationCancellationInfo
{
	public string Thumbprint { get; set; }

	public int TimeoutInMs { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public ComponentType Component { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public ComponentType ComponentConnectedTo { get; set; }

	public string RootCertificateThumbprint { get; set; }
}
