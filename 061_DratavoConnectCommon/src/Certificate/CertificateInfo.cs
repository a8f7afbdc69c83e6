/*
 * Describes a stored certificate: its file content, password, thumbprint, type, protocol and
 * component. CertificateStore saves and loads this shape. The three enums are written to JSON as
 * names.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Common.Certificate;

public class CertificateInfo
{
	public FileType Certificate { get; set; }

	public string Password { get; set; }

	public string Thumbprint { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public CertificateType CertificateType { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public Protocol Protocol { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public ComponentType Component { get; set; }
}
