namespace Dratavo.HelpDesk.Framework.Configuration.Providers
{
    /// <summary>
    /// Reads typed configuration objects from the settings store.
    /// </summary>
    public interface IConfigurationProvider
    {
        T ReadConfiguration<T>() where T : new();

        /// <summary>
        /// The group whose settings the provider reads; null for the global settings.
        /// </summary>
        int? GroupId { get; }

        T UpdateConfiguration<T>(T configuration) where T : new();
    }
}
