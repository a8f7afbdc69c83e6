namespace Dratavo.HelpDesk.Service.Contracts.RemoteControl
{
    /// <summary>
    /// The remote-control certificate and key of one MC connection (stored encrypted).
    /// </summary>
    public class RemoteControlCertificateModel
    {
        public int McId { get; set; }

        public string CertificateData { get; set; }

        public string KeyData { get; set; }
    }
}
