using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class ServerStartupTests
{
    /// <summary>
    /// ServerStartup's MVC registration, as the program makes it, finds every controller of the
    /// program and maps its attribute routes.
    /// </summary>
    [Fact]
    public void EveryControllerOfTheProgramHasItsRoutesMapped()
    {
        // ApplicationName must be the program's assembly so MVC finds the program's controllers
        // rather than the test assembly's.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(ServerStartup).Assembly.GetName().Name });
        new ServerStartup().ConfigureServices(builder.Services);
        using var app = builder.Build();

        var actions = app.Services.GetRequiredService<IActionDescriptorCollectionProvider>().ActionDescriptors.Items
            .OfType<ControllerActionDescriptor>().ToList();
        var controllers = typeof(ServerStartup).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(ControllerBase).IsAssignableFrom(t)).ToList();

        // The lower bound keeps an empty type scan from letting the next check pass with nothing
        // to check.
        Assert.True(controllers.Count >= 45, $"{controllers.Count} controllers");
        Assert.All(controllers, c => Assert.Contains(actions, a => a.ControllerTypeInfo == c.GetTypeInfo()));
        var templates = actions.Select(a => a.AttributeRouteInfo?.Template).ToHashSet();
        // These templates check that attribute routes themselves are mapped, not only that
        // controllers were found.
        Assert.Contains("api/devices/hard-delete", templates);
        Assert.Contains("api/license/enabled", templates);
        Assert.Contains("api/scim/v2/Roles", templates);
        Assert.Contains("api/settings/global-proxy", templates);
    }
}
