/*
 * Serializable, sealed subtype of DirectoryServiceException, so handlers catching the base type
 * also receive security failures.
 */
using System;

namespace Dratavo.Connect.ManagementServer.Services.Ldap
{
    [Serializable]
    public sealed class DirectoryServiceSecurityException : DirectoryServiceException
    {
        public DirectoryServiceSecurityException(string message) : base(message)
        {
        }

        public DirectoryServiceSecurityException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
