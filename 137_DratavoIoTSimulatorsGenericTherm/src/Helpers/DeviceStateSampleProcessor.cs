using System;
using System.Net;
using NJsonSchema;
using NSwag;
using NSwag.Generation.Processors;
using NSwag.Generation.Processors.Contexts;
using Dratavo.IoT.Simulators.Common.GenericSim;

namespace Dratavo.IoT.Simulators.GenericThermal.Helpers;

/// <summary>
/// Adds a sample device state response to the generated API description.
/// </summary>
public class DeviceStateSampleProcessor : IOperationProcessor
{
    /// <summary>
    /// A bool indicating if the program has started.
    /// </summary>
    public static bool ProgramStarted;

    /// <summary>
    /// Gets the sample device object.
    /// </summary>
    /// <value>This is the sample device object.</value>
    Device deviceSample;

    /// <summary>
    /// Gets the error object that will be returned when called via swagger UI.
    /// </summary>
    /// <value>This is the error object.</value>
    Error deviceDiscoveryErrorSample = new()
    {
        errorId = ErrorId.deviceFinderStatePollingFailed,
        errorMessage = "Device state error"
    };

    /// <summary>
    /// Constructor.
    /// It generates the needed objects and stores them in fields.
    /// </summary>
    public DeviceStateSampleProcessor()
    {
        // The sample is built once per processor instance and reused for every operation this
        // processor handles.
        deviceSample = Device.CreateDevice();
    }

    /// <summary>
    /// Processes the responses of an operation which includes the device and error properties.
    /// </summary>
    /// <param name="context">The context that holds the description object.</param>
    /// <returns>A bool confirming the onOperationProcessing will occur.</returns>
    public bool Process(OperationProcessorContext context)
    {
        // Reads the schema and description of the generated OK response.
        string statusCode = Convert.ChangeType(HttpStatusCode.OK, HttpStatusCode.OK.GetTypeCode()).ToString();
        // This indexer needs an OK response to exist already, so the processor only suits
        // operations that declare one.
        JsonSchema deviceSchema = context.OperationDescription.Operation.Responses[statusCode].Schema;
        // Schema and description are read before the Clear below, because clearing would drop them
        // and the new response reuses both.
        string description = context.OperationDescription.Operation.Responses[statusCode].Description;

        //Removes any pre-existing generated responses.
        context.OperationDescription.Operation.Responses.Clear();

        //Adds the updated response to the OperationDescription so it'll override the pre-existing
        //generated response.
        context.OperationDescription.Operation.Responses.Add(statusCode, new OpenApiResponse()
        {
            Examples = new DeviceStateResponse()
            {
                device = deviceSample,
                error = deviceDiscoveryErrorSample
            },
            Schema = deviceSchema,
            Description = description
        });

        // Return true to signalize that the operation responses should be processed by NSwag.
        return true;
    }
}
