namespace Dratavo.HelpDesk.Framework.Security
{
    using System;
    using System.Security;

    /// <summary>
    /// A refusal whose message may be shown to the caller.
    /// </summary>
    [Serializable]
    public class PublicSecurityException : SecurityException
    {
        public PublicSecurityException()
        {
        }

        public PublicSecurityException(string message)
            : base(message)
        {
        }
    }
}
