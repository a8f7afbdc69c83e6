using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.WebEntities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Logging;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;
namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Handles local modifications of mutable action input files.
/// </summary>
public interface IActionInputFileUpdater
{
    /// <summary>
    /// Check if file related action inputs are stored in FileStore. If they are not, directly use the content.
    /// </summary>
    Task<(ErrorCode? Error, string ErrorMessage)> UpdateFileRelatedActionInputsCheckAvailabilityAsync(Action action);

    /// <summary>
    /// Gets the files from FileStore and update the content field of file-related inputs with directly used content.
    /// </summary>
    /// <remarks>The file resolution of FileStore service can only tell if the file item is in FileStore or not,
    /// but not if the file is really associated with an active transferring job or not.
    /// This is okay because that the association status is already "retrieved", such as in GetDeviceAction,
    /// GetDeviceTypeActionsAsync, and that we get to pass user permission down to this level, so that
    /// "invalid" file url could not come from the users.</remarks>
    /// <param name="inputs">The action action inputs.</param>
    /// <returns>Completed task.</returns>
    Task UpdateFileStoreFileAvailabilityAsync(IDictionary<string, InputView> inputs);

    /// <summary>
    /// Replace link names and/or local ips in FileStore file URIs.
    /// </summary>
    /// <param name="inputs">The action inputs.</param>
    /// <returns>The inputs parameter with URI's updated.</returns>
    IReadOnlyDictionary<string, string> FixFileStoreUrl(IReadOnlyDictionary<string, string> inputs);
}
