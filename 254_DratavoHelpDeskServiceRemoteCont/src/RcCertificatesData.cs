namespace Dratavo.HelpDesk.Service.RemoteControl.Database.Interface
{
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public class RcCertificatesData
    {
        public int RcCertificateId { get; set; }

        public int MobiControlConnectionId { get; set; }

        public string CertificateData { get; set; }

        public string KeyData { get; set; }
    }
}
