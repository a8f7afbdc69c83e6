/*
 * Authentication error base whose status defaults to ERR_AUTHENTICATION; subclasses such as
 * SignatureMismatchException pass their own status.
 */
using System;
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Base
{
    [Serializable]
    public class AuthenticationException : XTSException
    {
        public AuthenticationException(string message, XTSStatus status = XTSStatus.ERR_AUTHENTICATION) : base(message, status)
        {
        }
    }
}
