using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Linux.Iam;

namespace Dratavo.XTSocket.Linux;

/// <summary>
/// The non-Windows branch DIExtensions selects: Unix domain sockets in a socket folder instead of
/// named pipes.
/// </summary>
internal static class DependencyInjection
{
    public static IServiceCollection AddLinuxSharedServices(this IServiceCollection services)
    {
        // As on Windows, an IAuthController registered before this call is kept.
        if (services.All(sd => sd.ServiceType != typeof(IAuthController)))
        {
            services.AddTransient<IAuthController, LinuxAuthController>();
        }

        services.AddTransient<IDiscoverController, LinuxDiscoverController>()
            .AddTransient<IFilePathExtractor, LinuxFilePathExtractor>();

        return services;
    }

    public static IServiceCollection AddLinuxProducerServices(this IServiceCollection services)
    {
        services.AddTransient<ISocketBinding, UnixDomainSocketBinding>()
            .AddTransient<IMemoryApi, MemoryLinuxApi>()
            .AddTransient<IStorageApi, StorageLinuxApi>()
            .AddSingleton<ILastOpenedApi, LastOpenedLinuxApi>();

        return services;
    }

    public static IServiceCollection AddLinuxConsumerServices(this IServiceCollection services)
    {
        services.AddTransient<IClientSocket, UnixDomainClientSocket>();

        return services;
    }
}
