/*
 * XTSException subtype whose status defaults to ERR_IAM; callers may pass another status.
 */
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Iam
{
    public class IamException : XTSException
    {
        public IamException(string message, XTSStatus status = XTSStatus.ERR_IAM) : base(message, status)
        {
        }
    }
}
