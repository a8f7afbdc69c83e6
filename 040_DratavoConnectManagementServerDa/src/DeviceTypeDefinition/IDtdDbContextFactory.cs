namespace Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition
{
	/// <summary>
	/// Each call yields a new DtdDbContext that the caller owns and disposes.
	/// </summary>
	public interface IDtdDbContextFactory
	{
		/// <summary>
		/// Creates a new Dtd DB context
		/// </summary>
		/// <returns>New database context object</returns>
		DtdDbContext CreateNewDtdDbContext();
	}
}
