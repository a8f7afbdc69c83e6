using System.Collections.Generic;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Xunit;

namespace Dratavo.Connect.DataStructures.Tests;

public class PermissionTypesHelperTests
{
    [Fact]
    public void Device_permission_type_the_roles_do_not_grant_gives_none()
    {
        IReadOnlyDictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>> devicePermissions =
            new Dictionary<int, IReadOnlyDictionary<PermissionTypes, FunctionPermissions>>
            {
                [5] = new Dictionary<PermissionTypes, FunctionPermissions>
                {
                    [PermissionTypes.DeviceActionNormal] = FunctionPermissions.Read | FunctionPermissions.Update
                }
            };

        Assert.Equal(FunctionPermissions.Read | FunctionPermissions.Update,
            devicePermissions.GetDeviceFunctionalPermissions(5, PermissionTypes.DeviceActionNormal, out var normalMissed));
        Assert.Equal(FunctionPermissions.None,
            devicePermissions.GetDeviceFunctionalPermissions(5, PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew, out var certificateMissed));
        Assert.False(normalMissed);
        Assert.False(certificateMissed);
    }

    [Fact]
    public void Clearing_sensitive_data_drops_the_password_reset_token()
    {
        var user = new SecurityUser { UserName = "u", PasswordHash = "hash", PasswordResetJweToken = "token" };

        user.ClearSensitiveData();

        Assert.Null(user.PasswordHash);
        Assert.Null(user.PasswordResetJweToken);
        Assert.Equal("u", user.UserName);
    }
}
