/*
 * Unit of a validity length; Days is value zero and so the default.
 */
namespace Dratavo.CertificateManagement.Model
{
    public enum ValidPeriod
    {
        Days,
        Months,
        Years,
    }
}
