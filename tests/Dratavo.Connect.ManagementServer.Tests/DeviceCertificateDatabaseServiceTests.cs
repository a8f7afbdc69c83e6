/*
 * Tests two certificate queries against SQLite tables created only for the entities each test
 * names. The first checks that unlinking a certificate from a device outside the user's scope is
 * refused and that both existing links survive. The second checks which certificates of one
 * category count as not deployed for a device: of three MQTT client certificates, one has no link
 * to the device and one is the id given in the call, so only the remaining one is expected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class DeviceCertificateDatabaseServiceTests
{
    [Fact]
    public async Task ACertificateStaysLinkedToADeviceOutsideTheUsersScope()
    {
        // Both devices share certificate 5 through two link rows.
        using var context = SqliteTables.Create(typeof(Device), typeof(Certificate), typeof(DeviceToCertificate));
        context.Devices.AddRange(new Device { Id = 1, Name = "Printer A" }, new Device { Id = 2, Name = "Printer B" });
        context.Certificates.Add(new Certificate { Id = 5, CommonName = "printers", SerialNumber = "01" });
        context.DeviceToCertificates.AddRange(new DeviceToCertificate { DeviceId = 1, CertificateId = 5 }, new DeviceToCertificate { DeviceId = 2, CertificateId = 5 });
        context.SaveChanges();
        // The user's scope holds device 1 only; the certificate is visible through it.
        var helper = Fake<IUserRolesFilteringHelper>.Create((method, args) =>
        {
            switch (method.Name)
            {
                case nameof(IUserRolesFilteringHelper.GetAllowedDevicesAsQuery):
                    // Reports through the second argument that the user's device scope is
                    // restricted.
                    args[1] = true;
                    return context.Devices.Where(d => d.Id == 1);
                case nameof(IUserRolesFilteringHelper.CheckDeviceIdIsAllowed):
                    // Only device 1 passes the id check, so device 2 is outside the scope.
                    return (int)args[1]! == 1;
                default:
                    throw new NotSupportedException(method.Name);
            }
        });

        // Asks to unlink certificate 5 from device 2; only the filtering helper is supplied.
        var unlinked = await new DeviceCertificateDatabaseService(helper, null!).UnassociateWithDeviceAsync(context, 2, 5);

        Assert.False(unlinked);
        // Ids are sorted so the check does not depend on row order; both links must still exist.
        Assert.Equal(new[] { 1, 2 }, context.DeviceToCertificates.Select(d => d.DeviceId).OrderBy(id => id));
    }

    [Fact]
    public async Task AnUnlinkedCertificateOfTheCategoryIsNotPendingForTheDevice()
    {
        using var context = SqliteTables.Create(typeof(Certificate), typeof(DeviceToCertificate));
        context.Certificates.AddRange(
            new Certificate { Id = 10, CommonName = "new", SerialNumber = "10", Category = CertificateCategory.MQTT_Client_Certificate },
            new Certificate { Id = 11, CommonName = "older", SerialNumber = "11", Category = CertificateCategory.MQTT_Client_Certificate },
            new Certificate { Id = 12, CommonName = "uploaded", SerialNumber = "12", Category = CertificateCategory.MQTT_Client_Certificate });
        context.DeviceToCertificates.AddRange(
            new DeviceToCertificate { DeviceId = 1, CertificateId = 10, DeploymentStatus = DeploymentStatus.NotDeployed },
            new DeviceToCertificate { DeviceId = 1, CertificateId = 11, DeploymentStatus = DeploymentStatus.NotDeployed });
        context.SaveChanges();

        // Certificate 12 has no link to device 1 and 10 is the certificate id passed in, so only
        // 11 is expected back.
        var ids = await new DeviceCertificateDatabaseService(null!, null!).GetNotDeployedCertificateIdsForDeviceInCategoryAsync(context, 10, 1, CertificateCategory.MQTT_Client_Certificate);

        Assert.Equal(new[] { 11 }, ids);
    }
}
