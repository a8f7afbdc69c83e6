using Dratavo.IoT.Common;
using System;

namespace Dratavo.IoT.Installer.Common.Services.Clusterization;

/// <summary>
/// Protocol Adapter info.
/// </summary>
/// <remarks>
/// This class is not like other Info dto classes: we may not have all
/// pa details like Properties and Client certificate thumbprint.
/// We must consider this mess when working with this data.
/// </remarks>
public class ProtocolAdapterInfo
{
    /// <summary>
    /// Gets or sets the id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is cluster.
    /// </summary>
    public bool IsCluster { get; set; }

    /// <summary>
    /// Gets or sets the type.
    /// </summary>
    public ComponentType Type { get; set; }

    /// <summary>
    /// Gets or sets the webhook receiver address.
    /// </summary>
    public string WebhookReceiverAddress { get; set; }
}
