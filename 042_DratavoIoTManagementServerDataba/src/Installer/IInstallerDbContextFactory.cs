namespace Dratavo.IoT.ManagementServer.Database.Installer;

/// <summary>
/// Use this factory to get DbContext instance to connect and work with the Installation db.
/// </summary>
public interface IInstallerDbContextFactory
{
    InstallerDbContext CreateNewInstallerDbContext();
}
