/*
 * Key lengths whose values equal their bit counts, so casting Size_3072 to int gives 3072; the
 * default 0 is no named size.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities
{
    public enum KeySize
    {
        Size_2048 = 2048,
        Size_3072 = 3072,
        Size_4096 = 4096,
        Size_8192 = 8192
    }
}
