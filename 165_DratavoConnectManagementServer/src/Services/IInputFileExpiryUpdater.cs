/*
 * Declares an asynchronous contract for refreshing file-store availability, either for a keyed set
 * of input views or for one action's inputs, the latter returning a flag and text.
 */
using Dratavo.Connect.ManagementServer.WebEntities;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services
{
    public interface IInputFileExpiryUpdater
    {
        Task UpdateFileStoreFileAvailabilityAsync(IDictionary<string, InputView> inputs);
        Task<(bool, string)> UpdateFileStoreActionInputsCheckAvailability(Action action);
    }
}
