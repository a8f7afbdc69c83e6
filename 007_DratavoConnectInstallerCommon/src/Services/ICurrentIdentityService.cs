/*
 * Declares how the installer reads the current user's name and privilege status.
 */
namespace Dratavo.Connect.Installer.Common.Services;

public interface ICurrentIdentityService
{
    string GetUserName();

    bool IsPrivileged();
}
