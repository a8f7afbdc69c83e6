namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Registered by <see cref="AdministrationContainer"/>; no caller resolves it, so it offers nothing yet.
    /// </summary>
    public interface IConfigManager
    {
    }

    internal sealed class ConfigManager : IConfigManager
    {
    }
}
