/*
 * Shared base for strategies that gather facts into the clone manifest of a CloneContext. Callers
 * must set Context before ExecuteAsync, because Manifest reads through it. AddOrUpdateManifest
 * merges a batch of components into Manifest.ConnectComponents by ComponentId.
 * PopulateComponentAsWindowsService finds or creates one component and stamps it with local
 * machine and service details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;

namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal abstract class BaseInfoAssemblyStrategy : IInfoAssembleStrategy
{
    /// <summary>
    /// GetCurrentMethod here is the static initializer, so the logger context is this base type
    /// even when derived strategies log.
    /// </summary>
    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public abstract string Name { get; }

    public abstract Task ExecuteAsync();

    public CloneContext Context { get; set; }

    protected ConnectManifestInfo Manifest => Context.Manifest;

    protected void AddOrUpdateManifest<T>(IEnumerable<T> components, Action<T, T> updateFn)
        where T : ConnectComponentInfo
    {
        foreach (var component in components)
        {
            var exist = Manifest.ConnectComponents.FirstOrDefault(x => x.ComponentId == component.ComponentId);
            // With no match, the incoming component is appended. A match of type T is updated in
            // place as (existing, incoming). A match of another type is only logged and left
            // unchanged.
            switch (exist)
            {
                case null:
                    Manifest.ConnectComponents.Add(component);
                    break;
                case T t:
                    updateFn(t, component);
                    break;
                default:
                    Log.Error(
                        "Expecting component {ComponentComponentId} to be {ConnectComponentInfoName} but it is {S}",
                        component.ComponentId, typeof(T).Name, exist.GetType().Name
                    );
                    break;
            }
        }
    }

    protected T PopulateComponentAsWindowsService<T>(string componentId, ServiceDescription windowsService)
        where T : ConnectComponentInfo, new()
    {
        var foundInManifest = Manifest.ConnectComponents.FirstOrDefault(x => x.ComponentId == componentId);

        if (foundInManifest == null)
        {
            foundInManifest = new T { ComponentId = componentId };
            Manifest.ConnectComponents.Add(foundInManifest);
        }

        foundInManifest.MachineName = Environment.MachineName;
        foundInManifest.ServiceName = windowsService.ServiceName;
        foundInManifest.ServicePath = windowsService.PathName;
        foundInManifest.DisplayName = windowsService.DisplayName;
        foundInManifest.InstallDirPath = InstallerHelper.GetCurrentInstallationPath();

        // If an existing entry with this id is of another component type, this cast throws
        // InvalidCastException.
        return (T)foundInManifest;
    }
}
