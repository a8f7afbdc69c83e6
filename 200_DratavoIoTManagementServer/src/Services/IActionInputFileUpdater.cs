using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.WebEntities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;
namespace Dratavo.IoT.ManagementServer.Services
{
    /// <summary>
    /// Action Related File Updater
    /// </summary>
    public interface IActionInputFileUpdater
    {
        /// <summary>
        /// Checks the file availability based on action's inputs type and returns the copy of the action's updated inputs.
        /// </summary>
        /// <param name="action">Action</param>
        /// <returns>Returns file available or not and file store exception message</returns>
        Task<(ErrorCode? ErrorCode, string Message)> UpdateFileRelatedActionInputsCheckAvailabilityAsync(Action action);

        /// <summary>
        /// Updates the file store file availability.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        Task UpdateFileStoreFileAvailabilityAsync(IDictionary<string, InputView> inputs);

        /// <summary>
        /// Fixes the file store URL.
        /// </summary>
        /// <param name="inputs">The action inputs.</param>
        /// <returns>Updated inputs with fixed FileStore URL.</returns>
        IReadOnlyDictionary<string, string> FixFileStoreUrl(IReadOnlyDictionary<string, string> inputs);
    }
}
