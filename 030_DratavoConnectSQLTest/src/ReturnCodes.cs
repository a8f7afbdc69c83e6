/*
 * Exit codes shared by DBTest and Program. Success is 1 rather than 0, so a zero exit code does
 * not mean the test passed.
 */
namespace Dratavo.Connect.SQLTest;

internal class ReturnCodes
{
    internal const int CODE_SUCCESS = 1;
    internal const int CODE_FAIL_GENERAL = 2;
    internal const int CODE_FAIL_ARGS = 3;
    internal const int CODE_FAIL_CREDS = 4;
    internal const int CODE_FAIL_NETWORK = 5;
    internal const int CODE_FAIL_DOMAIN = 6;
    internal const int CODE_ACCOUNT_DISABLED = 7;
}
