/*
 * Saves and loads one simulator's state through the ObjectPersister base. Both methods branch on
 * useNewtonSoft in the same way: false routes to the base JSON methods, and true to the base
 * WriteAsync/ReadAsync. A load therefore reaches the counterpart of the save made with the same
 * flag.
 */
using System.IO;
using System.Threading.Tasks;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Serilog;

namespace Dratavo.Connect.Simulators.Common;

/// <summary>
/// Persists simulator state in a folder per name and device id under the simulators state folder
/// </summary>
public class SimulatorPersister : ObjectPersister
{
    /// <summary>
    /// State lives under the simulators state path, then name, then deviceId, so each name/device
    /// pair gets its own folder.
    /// </summary>
    public SimulatorPersister(string deviceId, string name) : base(Path.Combine(Paths.GetSimulatorsStatePath(), name, deviceId), null, Serilog.Log.ForContext<SimulatorPersister>().Wrap())
    {
    }

    public async Task SaveToFileAsync<T>(T simulator, bool useNewtonSoft)
    {
        if (!useNewtonSoft)
        {
            await base.WriteJsonAsync(simulator).ConfigureAwait(false);
        }
        else
        {
            await base.WriteAsync(simulator).ConfigureAwait(false);
        }
    }

    public async Task<T> LoadFromFileAsync<T>(bool useNewtonSoft)
    {
        if (!useNewtonSoft)
        {
            return await base.ReadJsonAsync<T>().ConfigureAwait(false);
        }
        else
        {
            return await base.ReadAsync<T>().ConfigureAwait(false);
        }
    }
}
