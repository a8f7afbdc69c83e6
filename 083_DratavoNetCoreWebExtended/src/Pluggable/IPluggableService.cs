using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.NetCore.Web
{
    /// <summary>
    /// A module of a web host: it takes part in every host configuration stage.
    /// </summary>
    public interface IPluggableService
    {
        void ConfigureAppConfiguration(WebHostBuilderContext context, IConfigurationBuilder config);

        void ConfigureServices(WebHostBuilderContext context, IServiceCollection services);

        void ConfigureApplication(WebHostBuilderContext context, IApplicationBuilder app);

        void ConfigureEndpoints(WebHostBuilderContext context, IEndpointRouteBuilder endpoints);
    }
}
