/*
 * Picks the REST bulk-import handler for an API id: a blank id throws ArgumentNullException, one
 * fixed id yields the Epson handler, and every other id gets the default handler.
 */
using System;

using Dratavo.IoT.Protocols.Stacks.Base;

namespace Dratavo.IoT.Protocols.Stacks.Rest.BulkImportHandlers
{
    public static class RestBulkImportFactory
    {
        public static BaseBulkImportHandler<RestSettings> Get(string apiId)
        {
            if (string.IsNullOrWhiteSpace(apiId))
            {
                throw new ArgumentNullException(nameof(apiId));
            }

            switch (apiId)
            {
                case "5FB6B63F-5B77-4027-A09D-632ED4215145":
                    return new RestBulkImportHandlerEpson();

                default:
                    return new RestBulkImportHandler();
            }
        }
    }
}
