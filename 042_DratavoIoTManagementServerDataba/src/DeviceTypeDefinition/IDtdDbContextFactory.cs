namespace Dratavo.IoT.ManagementServer.Database.DeviceTypeDefinition;

/// <summary>
/// Use this factory to get DbContext instance to connect and work with the DTD db.
/// </summary>
public interface IDtdDbContextFactory
{
    DtdDbContext CreateNewDtdDbContext();
}
