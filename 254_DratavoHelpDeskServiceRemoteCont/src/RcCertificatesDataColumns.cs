using System;

namespace Dratavo.HelpDesk.Service.RemoteControl.Database.Interface
{
	[Flags()]
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public enum RcCertificatesDataColumns : long
	{
		All = -1L,
		None = 0,
		RcCertificateId = 1L,
		MobiControlConnectionId = 2L,
		CertificateData = 4L,
		KeyData = 8L
	}
}
