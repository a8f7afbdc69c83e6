/*
 * Installer exception carrying an InstallerErrorCode. Each constructor forwards to BaseException:
 * the message-only overload passes null as the parameter, and the longest overload also keeps the
 * inner exception.
 */
using System;
using Dratavo.IoT.Common.Exceptions;

namespace Dratavo.IoT.Installer.Common;

public class InstallerBaseException : BaseException<InstallerErrorCode>
{
    public InstallerBaseException(InstallerErrorCode errorCode) : base(errorCode)
    {
    }

    public InstallerBaseException(InstallerErrorCode errorCode, string message) : base(errorCode, null, message)
    {
    }

    public InstallerBaseException(InstallerErrorCode errorCode, string parameter, string message) : base(errorCode, parameter, message)
    {
    }

    public InstallerBaseException(InstallerErrorCode errorCode, string parameter, string message, Exception innerException) : base(errorCode, parameter, message, innerException)
    {
    }
}
