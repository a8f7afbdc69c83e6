/*
 * Resolves the collector for an IAM feature. A static table maps each supported feature to a
 * collector class, and GetCollector looks up that class and asks the dependency-injection
 * container for an instance. Several features share one collector class, so the container's
 * registration decides whether they also share one instance and its state. Any feature missing
 * from the table raises an IamException with status XTS_IAM_INVALID_INPUT.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.XTSocket.Error.Iam;
using Dratavo.XTSocket.Iam.Interfaces;
using Dratavo.XTSocket.Iam.Model;
using IamType = Dratavo.XTSocket.Iam.Model.IAM;

namespace Dratavo.XTSocket.Iam.Collectors;

/// <summary>
/// Maps each <see cref="IamType"/> value to its collector type.
/// Covers: System Performance, Memory, Storage, and Crash Logger categories.
/// </summary>
internal class IamFactory
{
    private static readonly Dictionary<IamType, Type> TypeMappings = new()
    {
        // Memory Collector
        { IamType.RAM_USED,           typeof(MemoryCollector) },
        { IamType.RAM_USED_PERCENT,   typeof(MemoryCollector) },
        { IamType.PRIVATE_MEMORY,     typeof(MemoryCollector) },

        // Performance
        { IamType.APP_PRIORITY,       typeof(PerformanceCollector) },

        // Storage
        { IamType.VIRTUAL_MEMORY,     typeof(StorageCollector) },
        { IamType.APP_CACHE,          typeof(StorageCollector) },
        { IamType.INTERNAL_STORAGE,   typeof(StorageCollector) },


        // App Collector
        { IamType.CRASHES,            typeof(AppCollector) },
        { IamType.LAST_OPENED,        typeof(AppCollector) },
    };

    private readonly IServiceProvider serviceProvider;

    public IamFactory(IServiceProvider serviceProvider)
    {
        this.serviceProvider = serviceProvider;
    }

    public ICollector GetCollector(IamType type)
    {
        if (!TypeMappings.TryGetValue(type, out var collectorType))
        {
            throw new IamException($"{type} not supported!", Dratavo.XTSocket.Common.Error.XTSStatus.XTS_IAM_INVALID_INPUT);
        }

        // GetRequiredService throws if the collector type is not registered, and the cast relies
        // on every mapped type implementing ICollector.
        return (ICollector)serviceProvider.GetRequiredService(collectorType);
    }
}
