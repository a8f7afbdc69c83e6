using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Utils;

namespace Dratavo.XTSocket.Common;

public static class DependencyInjection
{
    /// <summary>
    /// Registrations every platform shares; the platform adds its IFilePathExtractor.
    /// </summary>
    public static IServiceCollection AddCommonServices(this IServiceCollection services)
    {
        services.AddTransient<ICallerInfo, CallerInfo>();

        return services;
    }
}
