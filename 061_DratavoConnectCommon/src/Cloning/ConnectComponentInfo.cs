/*
 * Describes one Connect component as found on a machine: its Windows service entry, identity,
 * version and install directory. The JsonDerivedType attributes add a type discriminator (MS, LS,
 * FS, PA), so each subclass deserializes as its own type, and GetProgramFilesFolderNames lets each
 * kind list its folders under Program Files.
 */
using System.Collections;
using System.ComponentModel;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Common.Cloning;

/// <summary>
///     Info about a Connect component that can have a corresponding Windows service entry.
/// </summary>
[JsonDerivedType(typeof(MsComponentInfo), nameof(ComponentType.MS))]
[JsonDerivedType(typeof(LsComponentInfo), nameof(ComponentType.LS))]
[JsonDerivedType(typeof(FsComponentInfo), nameof(ComponentType.FS))]
[JsonDerivedType(typeof(PaComponentInfo), nameof(ComponentType.PA))]
public class ConnectComponentInfo : IWindowsServiceComponent
{
    public string? MachineName { get; set; }
    public string? ServiceName { get; set; }
    public string? ServicePath { get; set; }
    public string? DisplayName { get; set; }
    public string? ComponentId { get; set; }
    public string? Fqdn { get; set; }
    public ProductVersion? ProductVersion { get; set; }
    public string? InstallDirPath { get; set; }
    
    public virtual ICollection<string> GetProgramFilesFolderNames()
    {
        // The collection expression targeting ICollection<string> produces a mutable List, which
        // MsComponentInfo needs in order to append names. If the trim returns null, DirectoryInfo
        // throws ArgumentNullException despite the null-forgiving operator.
        return [new DirectoryInfo(Paths.TrimConnectExecutablePathDownToProgramFiles(ServicePath)!).Name];
    }
}
