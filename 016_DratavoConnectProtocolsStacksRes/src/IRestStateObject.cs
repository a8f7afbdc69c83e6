using Dratavo.Connect.Protocols.Stacks.Base;
using Dratavo.Connect.Protocols.Stacks.Rest.Configurations;
using System.Collections.Generic;
using System.Linq;
using Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.PrintServer.Common.Definitions;

namespace Dratavo.Connect.Protocols.Stacks.Rest;

/// <summary>
/// The interface for rest state object
/// (providing the state object via this interface helps make the code easier to unit test and reason about)
/// </summary>
public interface IRestStateObject : IStateObject
{
    /// <summary>
    /// Gets rest api settings which use apiId
    /// </summary>
    /// <param name="apiId"><see cref="Utilities.RestAPI.ApiId"/></param>
    List<RestSettings> GetAllSettingsForApi(string apiId);

    /// <summary>
    /// Gets pic periodic job settings for config from startup.
    /// </summary>
    PicPeriodicJobSettings PicPeriodicJobSettings { get; }
}
