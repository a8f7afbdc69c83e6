using System.Runtime.InteropServices;

namespace Dratavo.Connect.Common;

/// <summary>
/// The runtime an installer package is built for (the .NET RID such as "win-x64"). Unknown
/// text parses to Unknown; the current runtime is normalized to one of the known ones.
/// </summary>
public sealed record RuntimeIdentifier(string Value)
{
    public static readonly RuntimeIdentifier WinX64 = new("win-x64");
    public static readonly RuntimeIdentifier LinuxX64 = new("linux-x64");
    public static readonly RuntimeIdentifier LinuxArm64 = new("linux-arm64");
    public static readonly RuntimeIdentifier Unknown = new("unknown");

    private static readonly RuntimeIdentifier[] Known = [WinX64, LinuxX64, LinuxArm64];

    public static Lazy<RuntimeIdentifier> CurrentRuntimeNormalized { get; } = new(() =>
        (OperatingSystem.IsWindows(), OperatingSystem.IsLinux(), RuntimeInformation.OSArchitecture) switch
        {
            (true, _, Architecture.X64) => WinX64,
            (_, true, Architecture.X64) => LinuxX64,
            (_, true, Architecture.Arm64) => LinuxArm64,
            _ => Unknown
        });

    public static RuntimeIdentifier ParseSafely(string value) =>
        Known.FirstOrDefault(x => string.Equals(x.Value, value?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? Unknown;

    public override string ToString() => Value;
}
