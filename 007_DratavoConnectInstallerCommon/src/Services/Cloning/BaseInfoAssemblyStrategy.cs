/*
 * Base class for the steps that fill in the clone manifest. Each subclass supplies Name and
 * ExecuteAsync and works on the shared CloneContext, whose Manifest it reads and changes. Context
 * must be assigned before any helper runs, because Manifest is read through it.
 * AddOrUpdateManifest merges a batch of components by ComponentId.
 * PopulateComponentAsWindowsService finds or creates one entry and stamps it with this machine's
 * Windows service details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Serilog;

using Dratavo.Connect.Common.Cloning;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

internal abstract class BaseInfoAssemblyStrategy : IInfoAssembleStrategy
{
    /// <summary>
    /// Built in a static initializer, so the declaring type is this base class and every subclass
    /// logs under the same context.
    /// </summary>
    protected static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public abstract string Name { get; }
    public abstract Task ExecuteAsync();

    public CloneContext Context { get; set; }

    protected ConnectManifestInfo Manifest => Context.Manifest;

    protected void AddOrUpdateManifest<T>(IEnumerable<T> components, Action<T, T> updateFn) where T : ConnectComponentInfo
    {
        foreach (var component in components)
        {
            // Matching is by ComponentId only, and the first entry with that ID is used.
            var existingComponent = Manifest.ConnectComponents.FirstOrDefault(x => x.ComponentId == component.ComponentId);
            if (existingComponent == null)
            {
                // This is a new component never seen before, simply add and move on
                Manifest.ConnectComponents.Add(component);
                continue;
            }

            // An entry with the same ID but a different component type is left untouched. The
            // mismatch is logged and the incoming component is dropped.
            if (existingComponent is T manifest)
            {
                updateFn(manifest, component);
                continue;
            }

            // This should never happen
            Log.Error("Expecting component {ComponentComponentId} to be {ConnectComponentInfoName} but it is {S}",
                      component.ComponentId, nameof(T), existingComponent.GetType().Name);
        }
    }

    protected T PopulateComponentAsWindowsService<T>(string componentId, ServiceDescription windowsService) where T : ConnectComponentInfo, new()
    {
        var existing = Manifest.ConnectComponents.FirstOrDefault(x => x.ComponentId == componentId);
        if (existing == null)
        {
            existing = new T
            {
                ComponentId = componentId
            };
            Manifest.ConnectComponents.Add(existing);
        }

        // These fields are overwritten on every call, so an entry first created from database data
        // gains the local machine and service details here.
        existing.MachineName = Environment.MachineName;
        existing.ServiceName = windowsService.ServiceName;
        existing.ServicePath = windowsService.PathName;
        existing.DisplayName = windowsService.DisplayName;
        existing.InstallDirPath = Context.ServiceInstaller.GetCurrentInstallationPath();

        return (T)existing;
    }
}
