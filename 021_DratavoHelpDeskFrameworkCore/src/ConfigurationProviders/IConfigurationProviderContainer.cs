namespace Dratavo.HelpDesk.Framework.Configuration.Providers
{
    /// <summary>
    /// Gives the configuration provider of a group.
    /// </summary>
    public interface IConfigurationProviderContainer
    {
        IConfigurationProvider GetConfigurationProvider(int? groupId);
    }
}
