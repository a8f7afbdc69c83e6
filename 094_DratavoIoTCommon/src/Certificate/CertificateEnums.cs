/*
 * Enumerations that classify certificates by protocol, subject name, role (root, client or server)
 * and source.
 */
namespace Dratavo.IoT.Common.Certificate;

public enum Protocol
{
	Ssl = 0,
	Http = 1,
	Websocket = 2,
	Mqtt = 3,
	MsCluster = 4,
	FsApiToken = 5,
	MsApiToken = 6
}

public enum CertificateSubjectName
{
	SOTICONNECTMS = 0,
	SOTICONNECTLS = 1,
	SOTICONNECTPARest = 2,
	SOTICONNECTPAMqtt = 3,
	SOTICONNECTPAMqttRpc = 4,
	SOTICONNECTPASnmp = 5,
	SOTICONNECTWHR = 6,
	SOTICONNECTFSS = 7,
	SOTICONNECTPAOnvif = 8,
}

public enum CertificateType
{
	root,
	client,
	server
}

public enum CertificateSource
{
	Generated,
	File,
	TrustStore,
}
