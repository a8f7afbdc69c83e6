/*
 * Registers API versioning so that the version is read from a URL path segment, requests without a
 * version fall back to the default version, and supported versions are reported in responses. An
 * MVC convention gives the default version to every type in the startup assembly that is, or
 * derives from, BaseApiController. The API explorer then groups endpoints by the formatted version
 * and substitutes that version into route templates.
 */
using System.Reflection;

using Asp.Versioning;
using Asp.Versioning.ApplicationModels;
using Asp.Versioning.ApiExplorer;
using Asp.Versioning.Conventions;

using Microsoft.AspNetCore.Mvc.ApplicationModels;

using Dratavo.Connect.ManagementServer.Controllers;

namespace Dratavo.Connect.ManagementServer.Utilities.Api;

public static class ApiVersioningExtensions
{
    public static IServiceCollection ConfigureApiVersioning(this IServiceCollection services) =>
        services.AddApiVersioning(options =>
            {
                options.ReportApiVersions = true;
                options.ApiVersionReader = new UrlSegmentApiVersionReader();
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.DefaultApiVersion = ApiVersion.Default;
            })
            .AddMvc(options =>
            {
                // The API controllers aren't marked with a version, so marking them as accepting the default API version
                foreach (var controller in GetAllControllers())
                {
                    options.Conventions.Controller(controller)
                            .HasApiVersion(ApiVersion.Default);
                }
            })
            .AddApiExplorer(options =>
            {
                options.GroupNameFormat = "VVV";
                options.SubstituteApiVersionInUrl = true;
                options.AssumeDefaultVersionWhenUnspecified = true;
                options.DefaultApiVersion = ApiVersion.Default;
            }).Services;

    /// <summary>
    /// Scans the assembly that holds ServerStartup. If the assembly is not found, the result is an
    /// empty array, so no controller conventions are added.
    /// </summary>
    private static Type[] GetAllControllers() =>
        Assembly.GetAssembly(typeof(ServerStartup))?.GetTypes()
            .Where(t => typeof(BaseApiController).IsAssignableFrom(t))
            .ToArray() ?? Array.Empty<Type>();

    private class BaseApiControllerSpecification : IApiControllerSpecification
    {
        private readonly Type type = typeof(BaseApiController).GetTypeInfo();

        /// <summary>
        /// Matches any controller whose type is BaseApiController or derives from it.
        /// </summary>
        public bool IsSatisfiedBy(ControllerModel controller) =>
            type.IsAssignableFrom(controller.ControllerType);
    }
}
