/*
 * Authentication error whose status defaults to ERR_SIGNATURE_MISMATCH.
 */
using System;
using Dratavo.XTSocket.Common.Error;

namespace Dratavo.XTSocket.Error.Authentication
{
    [Serializable]
    public class SignatureMismatchException : Base.AuthenticationException
    {
        /// <summary>
        /// The message embeds programId, so "app1" yields "The signature of app1 does not match a
        /// valid signature."
        /// </summary>
        public SignatureMismatchException(string programId, XTSStatus status = XTSStatus.ERR_SIGNATURE_MISMATCH) : 
            base($"The signature of {programId} does not match a valid signature.", status)
        {
        }
    }
}
