using System;
using Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

namespace Dratavo.Connect.Protocols.Stacks.Rest.BulkImportHandlers;

/// <summary>
/// Factory class for creating <see cref="BaseBulkImportHandler{T}"/> instances based on the API type.
/// </summary>
public static class RestBulkImportFactory
{
    /// <summary>
    /// Gets the bulk import handler for the specified API.
    /// </summary>
    /// <param name="apiId">.</param>
    /// <returns>The bulk import handler for the specified API type.</returns>
    /// <exception cref="ArgumentNullException" />
    public static Base.BaseBulkImportHandler<RestSettings> Get(string apiId)
    {
        // Whitespace-only ids count as missing and also throw ArgumentNullException.
        if (string.IsNullOrWhiteSpace(apiId))
        {
            throw new ArgumentNullException(nameof(apiId));
        }

        // Ids are matched exactly and case-sensitively. Any other id, including a lower-case form
        // of these, gets the generic RestBulkImportHandler.
        return apiId switch
        {
            "5FB6B63F-5B77-4027-A09D-632ED4215145" => new RestBulkImportHandlerEpson(),
            "70F1F3CC-FD93-4ADB-87B1-A9186FBDBA0D" => new RestBulkImportHandlerZebraTcp(),
            "82E49A89-6AAB-4774-8450-6737FE666D26" => new GenericTcpPrinterBulkImportHandler(),
            _ => new RestBulkImportHandler(),
        };
    }
}
