using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.NetCore.Web
{
    /// <summary>
    /// Collects the stage callbacks of one module; a stage without a callback does nothing.
    /// </summary>
    public sealed class PluggableServiceBuilder
    {
        private Action<WebHostBuilderContext, IServiceCollection> _services;
        private Action<WebHostBuilderContext, IApplicationBuilder> _application;
        private Action<WebHostBuilderContext, IEndpointRouteBuilder> _endpoints;

        public PluggableServiceBuilder WithServices(Action<WebHostBuilderContext, IServiceCollection> action)
        {
            _services += action;
            return this;
        }

        public PluggableServiceBuilder WithApplication(Action<WebHostBuilderContext, IApplicationBuilder> action)
        {
            _application += action;
            return this;
        }

        public PluggableServiceBuilder WithEndpoints(Action<WebHostBuilderContext, IEndpointRouteBuilder> action)
        {
            _endpoints += action;
            return this;
        }

        public IPluggableService Build() => new PluggableService(_services, _application, _endpoints);

        private sealed class PluggableService : IPluggableService
        {
            private readonly Action<WebHostBuilderContext, IServiceCollection> _services;
            private readonly Action<WebHostBuilderContext, IApplicationBuilder> _application;
            private readonly Action<WebHostBuilderContext, IEndpointRouteBuilder> _endpoints;

            public PluggableService(
                Action<WebHostBuilderContext, IServiceCollection> services,
                Action<WebHostBuilderContext, IApplicationBuilder> application,
                Action<WebHostBuilderContext, IEndpointRouteBuilder> endpoints)
            {
                _services = services;
                _application = application;
                _endpoints = endpoints;
            }

            public void ConfigureAppConfiguration(WebHostBuilderContext context, IConfigurationBuilder config)
            {
            }

            public void ConfigureServices(WebHostBuilderContext context, IServiceCollection services) => _services?.Invoke(context, services);

            public void ConfigureApplication(WebHostBuilderContext context, IApplicationBuilder app) => _application?.Invoke(context, app);

            public void ConfigureEndpoints(WebHostBuilderContext context, IEndpointRouteBuilder endpoints) => _endpoints?.Invoke(context, endpoints);
        }
    }
}
