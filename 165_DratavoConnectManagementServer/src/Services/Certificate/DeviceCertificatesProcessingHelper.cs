/*
 * Checks whether the current user may generate, deploy or renew certificates on one device. It
 * loads permissions for only that permission type and device, then asks whether the functional
 * permission allows update.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public static class DeviceCertificatesProcessingHelper
{
    public static async ValueTask<bool> UserHasPermissionToGenerateDeployOrRenewCertificatesAsync(
        IUserRolesFilteringHelper userRolesFilteringHelper,
        ApplicationDbContext context,
        int deviceId)
    {
        var permissions = await userRolesFilteringHelper
            .GetDevicePermissions(context, new[] { deviceId }, [PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew]);

        // The out value from GetDeviceFunctionalPermissions is discarded; only CanUpdate decides
        // the result.
        bool _;
        return permissions
            .GetDeviceFunctionalPermissions(deviceId, PermissionTypes.DeviceActionCertificateGenerateDeployOrRenew, out _)
            .CanUpdate();
    }
}
