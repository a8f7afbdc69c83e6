namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// Has no members of its own; it satisfies the reader interface only through how it is
    /// declared.
    /// </summary>
    public sealed class ConfigurationManagerReader : IAppConfigReader
    {
    }
}
