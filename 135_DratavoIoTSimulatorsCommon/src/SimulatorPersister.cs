/*
 * Saves and loads a simulator's state through the ObjectPersister base class. Each state lives in
 * its own folder under the simulators state path, given by name and then device id. A flag on both
 * methods chooses between the base class's JSON pair of methods and its other read/write pair.
 */
using System.Text.Json;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.HostAccess;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Simulators.Common
{
    public class SimulatorPersister : ObjectPersister
    {
        /// <summary>
        /// Passes no data protector and wraps a Serilog logger tagged with this class.
        /// </summary>
        public SimulatorPersister(string deviceId, string name)
            : base(path: Path.Combine(Paths.GetSimulatorsStatePath(), name, deviceId),
                dataProtector: null,
                Serilog.Log.ForContext<SimulatorPersister>().Wrap())
        {
        }

        public async Task SaveToFileAsync<T>(T simulator, bool useNewtonSoft)
        {
            if (!useNewtonSoft)
            {
                // ConfigureAwait(false) keeps the continuation from being posted back to the
                // caller's synchronization context.
                await WriteJsonAsync(simulator).ConfigureAwait(false);
            }
            else
            {
                await WriteAsync(simulator).ConfigureAwait(false);
            }
        }

        public async Task<T> LoadFromFileAsync<T>(bool useNewtonSoft)
        {
            if (!useNewtonSoft)
            {
                return await ReadJsonAsync<T>().ConfigureAwait(false);
            }
            else
            {
                return await ReadAsync<T>().ConfigureAwait(false);
            }

        }
    }
}
