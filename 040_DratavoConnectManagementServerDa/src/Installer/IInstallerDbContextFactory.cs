namespace Dratavo.Connect.ManagementServer.Database.Installer
{
	/// <summary>
	/// Each call yields a new InstallerDbContext that the caller owns and disposes.
	/// </summary>
	public interface IInstallerDbContextFactory
	{
		/// <summary>
		/// Creates a new Installer Database Context
		/// </summary>
		/// <returns>New Installer database context object</returns>
		InstallerDbContext CreateNewInstallerDbContext();
	}
}
