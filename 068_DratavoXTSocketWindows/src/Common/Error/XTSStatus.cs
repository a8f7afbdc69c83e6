/*
 * Status codes form a tree in which each child is its parent shifted left by BIT_SIZE bits with a
 * low byte added. The helpers walk up that tree by shifting right.
 */
namespace Dratavo.XTSocket.Common.Error;

public enum XTSStatus
{
    UNKNOWN = 0,
    SUCCESS = 1,
    FAILURE = 2,
    VALIDATION = 514,
    REQUEST = 131585,
    INVALID_ARGUMENT = 33685761,
    INVALID_CONSUMER = 33685762,
    INVALID_FEATURE = 33685763,
    NOT_POLLING = 33685764,
    NOT_SUBSCRIBED = 33685765,
    RESPONSE = 131586,
    KEY_NOT_FOUND = 33686017,
    NULL_RESPONSE = 33686018,
    TYPE_MISMATCH = 33686019,
    SCHEMA = 515,
    SCHEMA_READ = 131841,
    MISSING_SCHEMA = 131842,
    INVALID_RETURN_TYPE = 131843,
    SCHEMA_BUILD = 131844,
    DUPLICATE_ELEMENT = 33752065,
    SCHEMA_ARGS = 33752066,
    BUILD = 516,
    METADATA_NOT_FOUND = 132097,
    CALLBACK_NOT_FOUND = 132098,
    INVALID_PACKAGE = 517,
    REGISTRY = 518,
    CREATE_KEY = 132609,
    OPEN_KEY = 132610,
    INVALID_SOCKET_KEY = 132611,
    REFLECTION = 519,
    METHOD_NOT_FOUND = 132865,
    // Names used by the current library generation; most are aliases of the codes above, the
    // authentication, IAM and RPC families continue the same hierarchy.
    Success = SUCCESS,
    GENERAL_ERROR = FAILURE,
    OPERATION_FAILED = FAILURE,
    ERR_VALIDATION = VALIDATION,
    VALIDATION_ERROR = VALIDATION,
    XTS_INVALID_REQUEST = REQUEST,
    INVALID_ARGUMENTS = INVALID_ARGUMENT,
    INVALID_JSON_PATH = 33685766,
    XTS_E_VALID_INVALID_JSON_PATH = INVALID_JSON_PATH,
    RESPONSE_INVALID = RESPONSE,
    ERR_SCHEMA = SCHEMA,
    InvalidSchema = SCHEMA_ARGS,
    ERR_SCHEMA_DUPLICATE_ELEMENT = DUPLICATE_ELEMENT,
    ERR_REFLECTION = REFLECTION,
    ERR_AUTHENTICATION = 520,
    ERR_SIGNATURE_MISMATCH = 133121,
    XTS_E_AUTH_SIGNATURE_MISMATCH = ERR_SIGNATURE_MISMATCH,
    security = ERR_SIGNATURE_MISMATCH,
    ERR_IAM = 521,
    XTS_IAM_METADATA = 133377,
    XTS_IAM_INVALID_INPUT = 133378,
    RPC_ListenError = 133633
}

public static class XTSStatusMethods
{
    /// <summary>
    /// Each level of the status hierarchy occupies one byte.
    /// </summary>
    public const int BIT_SIZE = 8;

    public static XTSStatus GetStatusCode(int code)
    {
        // Removes one byte at a time until a defined value appears. For example, an undefined
        // 33685800 becomes 131585, which is REQUEST. Zero or negative input gives UNKNOWN.
        while (code > 0)
        {
            if (Enum.IsDefined(typeof(XTSStatus), code))
            {
                return (XTSStatus)code;
            }
            code >>= BIT_SIZE;
        }
        return XTSStatus.UNKNOWN;
    }

    /// <summary>
    /// True when parentStatus equals status or any ancestor reached by shifting status right.
    /// </summary>
    public static bool Is(this long status, XTSStatus parentStatus)
    {
        long st = status;
        long pst = (int)parentStatus;
        // The do-while compares before the first shift, so a status of 0 matches UNKNOWN. For
        // example, INVALID_ARGUMENT shifts to REQUEST and then to VALIDATION, so it Is VALIDATION.
        do
        {
            if (pst == st) return true;
            st >>= BIT_SIZE;
        } while (st > 0);
        return false;
    }

}
