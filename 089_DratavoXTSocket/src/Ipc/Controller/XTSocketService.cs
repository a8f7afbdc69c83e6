/*
 * Hosts the named-pipe RPC server as a background service. The constructor wraps the feature's
 * request handler in an RpcServer named by the ProgIdAttribute on the feature's runtime type.
 * ExecuteAsync starts that server, and Dispose releases it before the base service.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Dratavo.XTSocket.Ipc.mechanisms.NamedPipe.controllers;
using Dratavo.XTSocket.utils;

namespace Dratavo.XTSocket.Ipc.controller
{
    [SupportedOSPlatform("windows")]
    public class XTSocketService : BackgroundService
    {
        readonly RpcServer server;

        public XTSocketService(Transform.interfaces.IFeature iFeature)
        {
            server = new RpcServer(iFeature.GetIRequest(), GetProgId(iFeature));
        }

        private static string? GetProgId(object? obj)
        {
            return (Attribute.GetCustomAttribute(obj!.GetType(), typeof(ProgIdAttribute)) as ProgIdAttribute)?.Value;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Log.D(nameof(XTSocketService), "XTSocket Service starting...");
            server.Start();
            // Start returns as soon as the connection wait is queued, so this infinite delay keeps
            // ExecuteAsync running until stoppingToken cancels it.
            return Task.Delay(Timeout.Infinite, stoppingToken);
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
            GC.SuppressFinalize(this);
        }

        ~XTSocketService()
        {
            Dispose();
        }
    }
}
