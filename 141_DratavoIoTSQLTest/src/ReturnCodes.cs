/*
 * Result codes shared by DBTest, the console exit code and the service result file; success is 1
 * rather than 0, and each failure kind has its own value from 2 to 7.
 */
namespace Dratavo.IoT.SQLTest
{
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
}
