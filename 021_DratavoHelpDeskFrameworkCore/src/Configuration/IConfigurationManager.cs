namespace Dratavo.HelpDesk.Framework.Core.Configuration
{
    /// <summary>
    /// Access to the application's configuration file, so it can be replaced in the container.
    /// </summary>
    public interface IConfigurationManager
    {
        object GetSection(string sectionName);

        T GetSection<T>(string sectionName) where T : class;

        string GetConnectionString(string name);
    }
}
