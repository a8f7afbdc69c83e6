/*
 * Lists three SHA variants with fixed values 5 to 7, in descending hash size.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum SigningAlgorithmLkupEnum
    {
        SHA512 = 5,
        SHA384 = 6,
        SHA256 = 7
    }
}
