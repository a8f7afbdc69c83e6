using Dratavo.CloudLink.Broker.Administration;
using JetBrains.Annotations;
using System.Linq;
using System.Management.Automation;


namespace Dratavo.CloudLink.Broker.Administration.CloudLink;

/// <summary>
///     Gets the keys of the administration configuration plus the JSON path.
/// </summary>
/// <example>
///     <code>PS C:\> Get-CloudLinkConfigurationKeys</code>
/// </example>
[PublicAPI]
[Cmdlet(VerbsCommon.Get, "CloudLinkConfigurationKeys")]
public sealed class GetCloudLinkConfigurationKeys : BaseVoidCmdlet
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="GetCloudLinkConfigurationKeys" /> class.
    /// </summary>
    public GetCloudLinkConfigurationKeys()
        : base(Listeners.LoggingListener)
    {
    }
    
    /// <inheritdoc />
    protected sealed override void VoidOperationImplementation()
    {
        // Sorted by key so the output order does not depend on registration order.
        foreach (ConfigurationPropertyInfo property in Configuration.Properties.Values.OrderBy(p => p.Key))
        {
            WriteObject(property.Key + (property.Encrypted ? " (Encrypted)" : string.Empty));
        }
    }
}
