/*
 * Installer exception that carries an InstallerErrorCode. Each constructor passes its arguments
 * unchanged to BaseException<InstallerErrorCode>, optionally with a parameter name, a message and
 * an inner exception.
 */
namespace Dratavo.Connect.Installer.Common;

using System;

using Dratavo.Connect.Common.Exceptions;

public class InstallerBaseException : BaseException<InstallerErrorCode>
{
    public InstallerBaseException(InstallerErrorCode errorCode)
        : base(errorCode)
    {
    }

    /// <summary>
    /// Passes null as the parameter argument, so only the code and message are set.
    /// </summary>
    public InstallerBaseException(InstallerErrorCode errorCode, string message)
        : base(errorCode, null, message)
    {
    }

    public InstallerBaseException(InstallerErrorCode errorCode, string parameter, string message)
        : base(errorCode, parameter, message)
    {
    }

    public InstallerBaseException(InstallerErrorCode errorCode, string parameter, string message, Exception innerException)
        : base(errorCode, parameter, message, innerException)
    {
    }
}
