namespace Dratavo.HelpDesk.Framework.Configuration.Providers
{
    /// <summary>
    /// Reads typed configuration objects from the settings store.
    /// </summary>
    public interface IConfigurationProvider
    {
        T ReadConfiguration<T>() where T : new();
    }
}
