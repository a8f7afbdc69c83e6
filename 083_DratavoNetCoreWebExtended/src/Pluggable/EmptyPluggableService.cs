using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.NetCore.Web
{
    /// <summary>
    /// Stands in the slot of a module that was not selected: every stage does nothing.
    /// </summary>
    public sealed class EmptyPluggableService : IPluggableService
    {
        public void ConfigureAppConfiguration(WebHostBuilderContext context, IConfigurationBuilder config)
        {
        }

        public void ConfigureServices(WebHostBuilderContext context, IServiceCollection services)
        {
        }

        public void ConfigureApplication(WebHostBuilderContext context, IApplicationBuilder app)
        {
        }

        public void ConfigureEndpoints(WebHostBuilderContext context, IEndpointRouteBuilder endpoints)
        {
        }
    }
}
