/*
 * NSwag operation processor that replaces an operation's responses with one 200 response holding
 * an example. The example is a DeviceStateResponse built from a sample device and a fixed
 * internal-error value. The original 200 schema and description are kept.
 */
using System;
using System.Net;
using NJsonSchema;
using NSwag;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using Dratavo.Connect.Simulators.Common.GenericSim;

namespace Dratavo.Connect.Simulators.GenericThermal.Helpers
{
    public class DeviceStateSampleProcessor : IOperationProcessor
    {
        public static bool ProgramStarted = false;
        private Device deviceSample;
        private Error deviceDiscoveryErrorSample = new Error { errorId = ErrorId.InternalError, errorMessage = "Device state error" };

        public DeviceStateSampleProcessor()
        {
            deviceSample = Device.CreateDevice(null);
        }

        public bool Process(OperationProcessorContext context)
        {
            // Converting the enum to its underlying Int32 and printing it gives "200", the key the
            // Responses dictionary uses.
            string statusCode = Convert.ChangeType(HttpStatusCode.OK, HttpStatusCode.OK.GetTypeCode()).ToString();
            // Schema and description are read before Clear so the new response can reuse them.
            JsonSchema schema = context.OperationDescription.Operation.Responses[statusCode].Schema;
            string description = context.OperationDescription.Operation.Responses[statusCode].Description;
            context.OperationDescription.Operation.Responses.Clear();
            context.OperationDescription.Operation.Responses.Add(statusCode, new OpenApiResponse()
            {
                Examples = new DeviceStateResponse
                {
                    device = deviceSample,
                    error = deviceDiscoveryErrorSample
                },
                Schema = schema,
                Description = description
            });
            // Returning true keeps the operation in the generated document.
            return true;
        }
    }
}
