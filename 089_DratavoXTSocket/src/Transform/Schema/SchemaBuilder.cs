using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Error.Base;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Transform.Controllers;
using Dratavo.XTSocket.Transform.Models;

namespace Dratavo.XTSocket.Transform.Schema;

using Schema = Dratavo.XTSocket.Transform.Models.Schema;

/// <summary>
/// Provides functionality to build and validate JSON schemas based on application metadata.
/// </summary>
internal class SchemaBuilder
{
    /// <summary>
    /// Represents the application instance used by the SchemaBuilder.
    /// Provides access to plugins and socket metadata.
    /// </summary>
    private XtsApplication _app;

    /// <summary>
    /// Provides utility methods for working with processes.
    /// </summary>
    private IProcessUtil _processUtil;

    /// <summary>
    /// Represents a logging mechanism used to record information, debug details, or error messages
    /// during the operation of the SchemaBuilder.
    /// </summary>
    private readonly ILogger<SchemaBuilder> logger;

    /// <summary>
    /// Maps each supported data type to its expected range count, value type and decimal precision.
    /// </summary>
    private readonly Dictionary<DataType, DataTypeInfo> _validator;

    /// <summary>
    /// Creates a new instance of the <see cref="SchemaBuilder"/> class.
    /// </summary>
    /// <param name="app">The application metadata, including plugin definitions.</param>
    /// <param name="processUtil">Utility providing process-related helper functions.</param>
    /// <param name="logger">Optional logger; if not provided a NullLogger is used.</param>
    public SchemaBuilder(XtsApplication app, IProcessUtil processUtil, ILogger<SchemaBuilder> logger = null)
    {
        _app = app;
        _processUtil = processUtil;
        this.logger = logger ?? NullLogger<SchemaBuilder>.Instance;
        _validator = new Dictionary<DataType, DataTypeInfo>()
        {
            { DataType.INTEGER , new DataTypeInfo(10, typeof(int))},
            { DataType.STRING , new DataTypeInfo(5, typeof(string))},
            { DataType.FLOAT1 , new DataTypeInfo(10, typeof(float),1)},
            { DataType.FLOAT2 , new DataTypeInfo(10 , typeof(float),2)},
            { DataType.FLOAT3,  new DataTypeInfo(10, typeof(float),3)},
            { DataType.FLOAT4,  new DataTypeInfo(10, typeof(float),4)},
        };
    }

    /// <summary>
    /// Builds and returns the schema that describes the application topics and generated JSON.
    /// </summary>
    /// <returns>A list of <see cref="Schema"/> objects representing the application's topic schemas.</returns>
    public List<Schema> BuildJson()
    {
        logger.LogInformation("building schema");
        return GetSchema();
    }

    /// <summary>
    /// Retrieves the list of plugin schemas available in the current application.
    /// </summary>
    /// <returns>A list of schemas provided by the application's plugins.</returns>
    private List<Schema> GetSchema()
    {
        logger.LogDebug("GetSchema");

        return GetSchemaFromPlugin();
    }


    /// <summary>
    /// Checks one topic's range list: count and element type for every supported type, then
    /// duplicate checks for strings, pair order and overlap for integers, and decimal places for
    /// floats. Throws SchemaException on the first rule broken.
    /// </summary>
    private void RunValidation(List<object> arr, DataType dType)
    {
        RunBasicValidation(arr, dType);

        switch (dType)
        {
            case DataType.STRING:
                RunStringValidation(arr);
                break;
            case DataType.INTEGER:
                RunNumberValidation(arr, dType);
                break;
            case DataType.FLOAT1:
            case DataType.FLOAT2:
            case DataType.FLOAT3:
            case DataType.FLOAT4:
                RunNumberValidation(arr, dType);
                // Decimal places are checked only after count, type and pair order have passed, so
                // every item here is already a float.
                RunFloatValidation(arr, _validator[dType].DecimalPoint.GetValueOrDefault());
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Ensures that no two range values are the same, except for "" values.
    /// </summary>
    private static void RunStringValidation(List<object> arr)
    {
        for (int i = 0; i < arr.Count; i++)
        {
            for (int j = i + 1; j < arr.Count; j++)
            {
                // The casts to dynamic make these comparisons run on the runtime string values, so
                // equal text counts as a repeat; an empty string may repeat freely.
                if ((dynamic)arr[i] != "" && (dynamic)arr[i] == (dynamic)arr[j])
                {
                    string message = "For ReturnType.STRING, range pairs must not same except \"\" pairs.";

                    throw new SchemaException(message);
                }
            }
        }
    }

    /// <summary>
    /// RunBasicValidation For Float, int ,String
    /// </summary>
    private void RunBasicValidation(List<object> arr, DataType dType)
    {
        // The range count comes from the table built in the constructor: ten values (five pairs)
        // for integers and floats, five values for strings.
        if (_validator.TryGetValue(dType, out var dtCount))
        {
            if (arr.Count != dtCount.Count)
            {
                throw new SchemaException($"For DataType.{dType}, ranges must contain {dtCount.Count} {dType}");
            }

            // Ensure all values match the expected type
            if (arr.Any(item => item.GetType() != dtCount.DataType))
            {
                throw new SchemaException($"For DataType.{dType}, ranges must contain only {dType}");
            }
        }
        else
        {
            throw new SchemaException($"{dType} is not Supported for Live view Topic");
        }
    }

    /// <summary>
    /// Validates numeric range pairs: min must be below max unless the pair is 0, 0,
    /// and pairs must not overlap.
    /// </summary>
    private static void RunNumberValidation(List<object> arr, DataType dType)
    {
        // Values are read two at a time as min, max; the even count checked earlier keeps arr[i +
        // 1] within bounds.
        for (int i = 0; i < arr.Count; i += 2)
        {
            dynamic min = arr[i];
            dynamic max = arr[i + 1];
            // A 0, 0 pair stands for an unused slot and is skipped, so it never has to satisfy min
            // < max.
            if (min == 0 && max == 0)
            {
                continue;
            }
            // A pair whose min equals its max is rejected as well, so every used pair must span a
            // nonzero width.
            if (min >= max)
            {
                throw new SchemaException("Range pair, max value greater than or equal to min value ");
            }
        }

        for (int i = 0; i < arr.Count; i += 2)
        {
            // Every pair is compared with each later pair once, so five pairs take ten overlap
            // checks.
            for (int j = i + 2; j < arr.Count; j += 2)
            {
                if (IsOverlap(arr[i], arr[i + 1], arr[j], arr[j + 1]))
                {
                    throw new SchemaException($"For DataType.{dType}, range pairs must not overlap except for 0, 0 pairs.");
                }
            }
        }
    }

    // RangeA_Max >= RangeB_Min && RangeB_Max >= RangeA_Min
    private static bool IsOverlap(dynamic min1, dynamic max1, dynamic min2, dynamic max2)
    {
        // An unused 0, 0 pair never overlaps anything, even when another pair's range covers zero.
        if ((min1 == 0 && max1 == 0) || (min2 == 0 && max2 == 0))
        {
            return false;
        }

        // The bounds are inclusive, so pairs that only touch still overlap: 0–5 and 5–10 fail, 0–5
        // and 6–10 pass.
        return !(max1 < min2 || max2 < min1);
    }

    /// <summary>
    /// Validates signature change values (sc) and optional signature change values (scVals)
    /// against the specified data type.
    /// </summary>
    /// <param name="scVals">The list of optional signature change values to validate (can be null).</param>
    /// <param name="sc">The signature change value to validate (can be null).</param>
    /// <param name="dType">The data type that both scVals and sc values must match.</param>
    /// <exception cref="SchemaException">
    /// Thrown when sc is provided and doesn't match the specified data type, or when scVals is provided
    /// and any of its values don't match the specified data type.
    /// </exception>
    /// <example>
    /// RunScValsValidation(new List&lt;object&gt; { 1, 2, 3 }, 5, DataType.INTEGER);
    /// </example>
    /// <example>
    /// RunScValsValidation(new List&lt;object&gt; { 1.1f, 2.5f, 3.3f }, 4.5f, DataType.FLOAT1);
    /// </example>
    /// <example>
    /// RunScValsValidation(null, 10, DataType.INTEGER); // scVals is optional
    /// </example>
    private static void RunScValsValidation(List<object> scVals, dynamic sc, DataType dType)
    {
        // Validate sc
        bool isInteger = dType == DataType.INTEGER;
        bool isFloat = (dType == DataType.FLOAT1 ||
                        dType == DataType.FLOAT2 ||
                        dType == DataType.FLOAT3 ||
                        dType == DataType.FLOAT4);

        // Helper function to check if a value matches the expected data type
        bool isTypeMatch(object value)
        {
            // For INTEGER only an int matches. For the float types an int or a float matches, so a
            // whole number may be given without a decimal part. Any other data type matches
            // nothing.
            bool isMatch = isInteger && value is int;
            if (!isMatch)
            {
                isMatch = isFloat && (value is int || value is float);
            }
            return isMatch;
        }

        string typeName = isInteger ? "int" : "int or float";

        // A null sc or a null scVals list is allowed and skips its check; an empty scVals list
        // always passes.
        if (sc != null && (!isTypeMatch(sc)))
        {
            throw new SchemaException($"sc value must be {typeName} for {dType}");
        }

        if (scVals != null && !scVals.All(isTypeMatch))
        {
            throw new SchemaException($"scVals values must contain only {typeName} for {dType}");
        }
    }

    private static void RunFloatValidation(List<object> arr, int maxPrecision)
    {
        foreach (dynamic item in arr)
        {
            // The "R" round-trip format with the invariant culture keeps the decimal separator a
            // '.', and prints the shortest text that reads back as the same float, so no extra
            // digits appear.
            string val = item.ToString("R", CultureInfo.InvariantCulture);
            string[] parts = val.Split('.');

            // Trailing zeros are dropped before counting. With FLOAT2, 1.25 passes and 1.255
            // fails. A value printed in exponent form, such as 1E-05, has no '.' and is not
            // checked.
            if (parts.Length == 2 && parts[1].TrimEnd('0').Length > maxPrecision)
            {
                throw new SchemaException($"For DataType.FLOAT{maxPrecision}, range pairs must not have more than {maxPrecision} decimal places.");
            }
        }
    }

    /// <summary>
    /// Converts plugin instances into schema objects.
    /// </summary>
    /// <returns>List of plugin-derived schemas.</returns>
    private List<Schema> GetSchemaFromPlugin()
    {
        var schemas = new List<Schema>();
        // A plugin whose topics break a rule throws, so no schema list is returned at all, not
        // even for the other plugins.
        foreach (Plugin plugin in _app.Plugins)
        {
            schemas.Add(GetSchema(plugin));
        }

        return schemas;
    }

    /// <summary>
    /// Creates a <see cref="Schema"/> instance from a plugin, including topic list and misc payloads.
    /// </summary>
    /// <param name="plugin">Plugin to map into a schema.</param>
    /// <returns>Schema representing the plugin and its topics.</returns>
    private Schema GetSchema(Plugin plugin)
    {
        return new Schema
        {
            ProgramId = _app.SocketInfo?.progId ?? "",
            Signature = _processUtil.GetProcessData().sign ?? "",
            Name = plugin.AppName,
            Desc = plugin.Description ?? "",
            FList = plugin.FList != null ? string.Join(",", plugin.FList) : "",
            TopicLists = GetTopicLists(plugin.Topics),
            Misc = plugin.GetSystemTextJsonMisc(),
            NewtonSoftMisc = plugin.GetNewtonsoftMisc(),
        };
    }

    /// <summary>
    /// Transforms plugin topics into <see cref="TopicList"/> schema entries.
    /// </summary>
    /// <param name="topics">List of plugin topics.</param>
    /// <returns>List of <see cref="TopicList"/> objects.</returns>
    private List<TopicList> GetTopicLists(List<PluginTopic> topics)
    {
        var topicLists = new List<TopicList>();
        foreach (PluginTopic topic in topics)
        {
            // Ranges are checked only when present; a topic with no settings skips both checks and
            // is listed with null settings fields.
            if (topic.Settings != null && topic.Settings.Ranges != null )
            {
                // DType is cast to DataType without a check; a value with no entry in the
                // validator table makes RunBasicValidation throw that the type is not supported.
                RunValidation(topic.Settings.Ranges, (DataType)topic.DType);
            }
            if (topic.Settings != null)
            {
                // This check runs even when Ranges is null, as long as Settings is present.
                RunScValsValidation(topic.Settings.ScVals, topic.Settings.SignificantChange, (DataType)topic.DType);
            }
            topicLists.Add(new TopicList
            {
                Message = topic.Message,
                Key = topic.Key,
                DataType = topic.DType,
                Description = topic.Description,
                DispUnits = topic.Settings?.DispUnits,
                Displayable = topic.Settings?.Displayable,
                Ranges = topic.Settings?.Ranges,
                Frequency = topic.Settings?.Frequency,
                SignficantChange = topic.Settings?.SignificantChange,
                ScVals = topic.Settings?.ScVals,
                Tab = topic.Tab
            });
        }

        return topicLists;
    }
}
