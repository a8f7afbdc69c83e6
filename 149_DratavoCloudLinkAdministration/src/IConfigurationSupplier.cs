namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Supplies the agent installation directory; the file paths are built by <see cref="ConfigurationSupplierExtensions"/>.
    /// </summary>
    public interface IConfigurationSupplier
    {
        string InstallationDirectoryPath { get; }
    }
}
