/*
 * A concrete handle over a fixed set of consumed resources: when the base class disposes it, the
 * stored callback receives the resources, and the Information text lists them for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Dratavo.Connect.Common.ResourceManagement;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement;

internal class ConsumedResourcesHandler : ConsumedResourcesHandlerBase
{
    public ConsumedResourcesHandler(Action<IEnumerable<ConsumedResource>> disposeHandler, params ConsumedResource[] consumedResources)
    {
        this.disposeHandler = disposeHandler;
        this.consumedResources = consumedResources;
    }

    private bool disposed;
    private Action<IEnumerable<ConsumedResource>> disposeHandler;
    private IEnumerable<ConsumedResource> consumedResources;

    /// <summary>
    /// Each entry is written as TypeId-Value and the entries are joined by commas, after the
    /// "Resources: " prefix.
    /// </summary>
    protected override string Information => consumedResources != null ? $"Resources: {string.Join(", ", consumedResources.Select(x => $"{x.TypeId}-{x.Value}"))}" : string.Empty;

    protected override void ProcessDisposing()
    {
        // The callback runs at most once: clearing both fields afterwards makes later calls do
        // nothing and drops the references.
        if (disposeHandler != null && consumedResources != null)
        {
            disposeHandler(consumedResources);
            disposeHandler = null;
            consumedResources = null;
        }
    }
}
