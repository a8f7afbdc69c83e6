/*
 * Registers the Windows implementations with a Microsoft DI container in three groups: shared
 * services (authentication, certificate checks, discovery, file paths), the producer side that
 * binds and serves named pipes, and the consumer side that connects to them. Every registration
 * except the last-opened API is transient, so each resolution yields a new instance.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Common.Iam.Interfaces;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Windows.Authentication;
using Dratavo.XTSocket.Windows.Authentication.Interfaces;
using Dratavo.XTSocket.Windows.Controllers;
using Dratavo.XTSocket.Windows.Iam;
using Dratavo.XTSocket.Windows.NamedPipe;
using Dratavo.XTSocket.Windows.NamedPipe.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows;

internal static class DependencyInjection
{
    public static IServiceCollection AddWindowsSharedServices(this IServiceCollection services)
    {
        // The auth controller is added only when no IAuthController registration exists yet, so a
        // registration made before this call is kept and not duplicated.
        if (services.All(sd => sd.ServiceType != typeof(IAuthController)))
        {
            services.AddTransient<IAuthController, WindowsAuthController>();
        }

        services.AddTransient<ICertificateExtractor, WindowsCertificateExtractor>()
            .AddTransient<IValidator, CertificateValidator>()
            .AddTransient<SignatureValidator>()
            .AddTransient<OrganisationValidator>()
            .AddTransient<CodeSigningEkuValidator>()
            .AddTransient<SignedCms>()
            .AddTransient<IDiscoverController, WindowsDiscoverController>()
            .AddTransient<IFilePathExtractor, WindowsFilePathExtractor>();

        return services;

    }
    public static IServiceCollection AddWindowsProducerServices(this IServiceCollection services)
    {
        // The Func registration lets NamedPipeSocketBinding create a server socket per
        // CreateServerSocket call; because INamedPipeServerSocket is transient, each call of the
        // delegate returns a fresh instance.
        services.AddTransient<INamedPipeServerSocket, NamedPipeServerSocket>()
            .AddTransient<ISocketBinding, NamedPipeSocketBinding>()
            .AddTransient<IMemoryApi, MemoryWindowsApi>()
            .AddTransient<IStorageApi, StorageWindowsApi>()
            .AddSingleton<ILastOpenedApi, LastOpenedWindowsApi>()
            .AddTransient<Func<INamedPipeServerSocket>>(ServiceProvider =>
                    {
                        // Enables ServiceProvider based INamedPipeServerSocket instance creation
                        return ServiceProvider!.GetRequiredService<INamedPipeServerSocket>;
                    });
        return services;
    }

    public static IServiceCollection AddWindowsConsumerServices(this IServiceCollection services)
    {
        services.AddTransient<IClientSocket, NamedPipeClientSocket>();

        return services;
    }
}
