/*
 * Key sizes in bits, with each member's value equal to its size.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities
{
    public enum KeySize
    {
        Size_2048 = 2048,
        Size_4096 = 4096,
        Size_8192 = 8192
    }
}
