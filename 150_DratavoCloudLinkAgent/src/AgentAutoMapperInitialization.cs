namespace Dratavo.CloudLink.Agent
{
    using AutoMapper;
    using Dratavo.CloudLink.Services.DirectoryServices;

    /// <summary>
    /// Configures the static AutoMapper maps the services' converters (ToContract) use.
    /// </summary>
    public static class AgentAutoMapperInitialization
    {
        public static void Initialize()
        {
            Mapper.Initialize(configuration => configuration.AddProfile<DirectoryServicesAutoMapperProfile>());
        }
    }
}
