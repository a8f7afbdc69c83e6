namespace Dratavo.CertificateManagement.Model;

/// <summary>
/// EKU for a template used by a CA in SCEP
/// </summary>
public class WindowsPhoneScepTemplateEku
{
    /// <summary>
    /// A null id marks a row that has not been saved yet.
    /// </summary>
    public int? Id { get; set; }
    public int CertificateTemplateId { get; set; }
    public int EkuId { get; set; }
}
