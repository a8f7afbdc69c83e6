using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Services.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.XTSocket.Tests;

/// <summary>
/// Producer side, run as its own process: "dotnet Dratavo.XTSocket.Tests.dll producer {progId} [secure]".
/// It serves until its standard input closes. Without "secure" it turns authentication off, since
/// no process here carries a Dratavo code-signing certificate.
/// </summary>
public static class ProducerProgram
{
    public static int Main(string[] args)
    {
        var progId = args[1];
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddXtSockProducerServices(builder =>
        {
            builder.AddIFeature<AnalyticsFeature>();
            builder.AddSocketDetails(new SocketConfig(progId, "localhost", "desktop"));
            var plugin = new Plugin(new List<string> { "Web analytics" }, "Surf", "Web browsing activity", null);
            plugin.EventTopic("webvisit", "Fired when a user visits a website.");
            builder.AdvertisePlugins(new List<Plugin> { plugin });
        });
        if (!args.Contains("secure"))
        {
            services.DisableXtSockAuthentication();
        }

        using var provider = services.BuildServiceProvider();
        var host = provider.GetRequiredService<IXtsHostService>();
        using var cts = new CancellationTokenSource();
        var run = host.RunAsync(cts.Token);
        Task.WaitAny(run, Task.Run(Console.In.ReadLine));
        cts.Cancel();
        host.Stop();
        return run.IsFaulted ? 1 : 0;
    }
}
