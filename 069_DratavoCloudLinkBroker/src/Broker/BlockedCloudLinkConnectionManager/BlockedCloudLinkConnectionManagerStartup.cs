/*
 * Exposes HTTP endpoints that let an authorized caller unblock an agent connection or ask whether
 * one is blocked, both backed by the connection guard from dependency injection. Create is static
 * and builds the pluggable service without constructing this class.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Broker.Proxy;
using Dratavo.NetCore.Web;
using System;

namespace Dratavo.CloudLink.Broker.Broker.BlockedCloudLinkConnectionManager
{
    internal class BlockedCloudLinkConnectionManagerStartup
    {
        private readonly IConnectionGuard _connectionGuard;
        public BlockedCloudLinkConnectionManagerStartup(IConnectionGuard connectionGuard)
        {
            _connectionGuard = connectionGuard;
            // Each construction blocks a newly generated GUID identifier with a fixed reason, so
            // every instance adds one distinct entry to the guard.
            _connectionGuard.Block($"{Guid.NewGuid()}", "Agent identifier reused.");
        }

        public static IPluggableService Create()
        {
            return new PluggableServiceBuilder()
                    .WithEndpoints((x, y) =>
                    {
                        y.MapDelete("/api/connections/{connectionId}", async context =>
                        {
                            // The guard is looked up on each request from the endpoint builder's
                            // service provider, not from the request's own services.
                            var guard = (IConnectionGuard)y.ServiceProvider.GetService(typeof(IConnectionGuard));
                            var result = guard.Unblock(context.Request.RouteValues["connectionId"].ToString());
                            await context.Response.WriteAsync(result.ToString());
                        }).RequireAuthorization();
                        y.MapGet("/api/connections/{connectionId}", async context =>
                        {
                            var guard = (IConnectionGuard)y.ServiceProvider.GetService(typeof(IConnectionGuard));
                            var result = guard.IsClaBlocked(context.Request.RouteValues["connectionId"].ToString());
                            await context.Response.WriteAsync(result.ToString());
                        }).RequireAuthorization();
                    })
                    .Build();
        }
    }
}
