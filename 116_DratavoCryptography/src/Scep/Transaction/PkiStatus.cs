/*
 * SCEP status values 0, 2 and 3. Value 1 is not defined here.
 */
namespace Dratavo.Cryptography.Scep.Transaction
{
    public enum PkiStatus
    {
        Success = 0,
        Failure = 2,
        Pending = 3
    }
}
