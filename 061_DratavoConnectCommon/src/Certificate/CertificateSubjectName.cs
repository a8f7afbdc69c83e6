namespace Dratavo.Connect.Common.Certificate;

/// <summary>
/// Named certificate subjects, one per component. The values follow declaration order, so inserting
/// a member shifts the numbers of every member after it.
/// </summary>
public enum CertificateSubjectName
{
	SOTICONNECTMS,
	SOTICONNECTLS,
	SOTICONNECTPARest,
	SOTICONNECTPAMqtt,
	SOTICONNECTPAMqttRpc,
	SOTICONNECTPASnmp,
	SOTICONNECTWHR,
	SOTICONNECTFSS,
	SOTICONNECTPAOnvif,
	KnoxManageAdapter,
	KnoxManageConfigAdapter,
	LdapBridge,
	ProxyAgent,
	WebAgentBridge,
}
