namespace Dratavo.Connect.AdminUtility.Tests;

/// <summary>
/// Puts a systemctl script first on PATH that answers list-unit-files and show the way systemd
/// does, for the units given; the watchdog runs it through bash like the real one.
/// </summary>
public sealed class FakeSystemctl : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("fake-systemctl").FullName;
    private readonly string _oldPath = Environment.GetEnvironmentVariable("PATH")!;

    /// <param name="units">name, description, ActiveState, executable path</param>
    public FakeSystemctl(params (string Name, string Description, string State, string Exec)[] units)
    {
        var list = string.Join("\n", units.Select(u => $"{u.Name}.service                 enabled         enabled"));
        var shows = string.Join("\n", units.Select(u =>
            $"  '{u.Name}.service') printf '%s\\n' '{{ path={u.Exec} ; argv[]={u.Exec} ; ignore_errors=no }}' '{u.Description}' '{u.State}' ;;"));
        var script = $"""
            #!/bin/bash
            case "$1" in
              --no-pager) printf 'UNIT FILE                       STATE           PRESET\n{list}\n' ;;
              show) case "$2" in
            {shows}
                *) exit 1 ;;
                esac ;;
            esac
            """;
        var path = Path.Combine(_dir, "systemctl");
        File.WriteAllText(path, script.Replace("\r", ""));
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", _dir + ":" + _oldPath);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", _oldPath);
        Directory.Delete(_dir, true);
    }
}
