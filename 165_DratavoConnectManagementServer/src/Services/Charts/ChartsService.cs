using System.Globalization;
using System.Reflection;

using NSwag.Annotations;

using Serilog;

using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.ChartEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceViews;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;

using SqExpress;
using SqExpress.Syntax.Functions.Known;
using SqExpress.Syntax.Value;

#if EnOut_Checks_Build
#nullable enable
#endif

namespace Dratavo.Connect.ManagementServer.Services.Charts;

/// <summary>
///     Defines the ChartsService class
/// </summary>
[OpenApiIgnore]
public class ChartsService(IDevicesDatabaseService devicesDatabaseService, IDeviceTypesInMemoryService deviceTypesInMemoryService)
    : IChartsService
{
    #region Private Constants

    private const int DefaultTake = 7;
    private const int MaxTake = 100;
    private const string OtherBucketName = "Other";
    private const string NoPABucketName = "No Adapter";
    private const string NoPIBucketName = "No Instance";

    #endregion Private Constants

    #region Logger

    /// <summary>
    ///     Defines the logger instance
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

    #endregion Logger

    #region IChartsService

    /// <summary>
    ///     Retrieves chart data based on the provided input and context.
    /// </summary>
    /// <param name="context">The <see cref="ApplicationDbContext" /> used to query the data.</param>
    /// <param name="chartsQuery"> The input view containing details for the creation of chart data, with multiple inputs.</param>
    /// <param name="externalNow">Option external "now" to use in the interval calculations</param>
    /// <param name="cancellationToken"> Optional cancellation token.</param>
    /// <returns>
    ///     A task that represents the asynchronous operation. The task result contains a <see cref="ChartDataView" />
    ///     object with the retrieved chart data.
    /// </returns>
    public async Task<List<ChartDataView?>?> GetChartsAsync(ApplicationDbContext context, ChartsQuery chartsQuery, DateTimeOffset? externalNow, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (chartsQuery.ChartInputViews == null)
        {
            throw new InvalidArgumentException(ErrorCode.ChartsNullInputView, "chartInputViews", "Null chart input views");
        }

        if (!chartsQuery.ChartInputViews.Any())
        {
            Log.Warning("List of chart input views is empty.");
            return null;
        }

        var charts = new List<ChartDataView?>();
        var deviceFilter = new DeviceListFilter(chartsQuery.DeviceIds, chartsQuery.DeviceTypeIds, chartsQuery.GroupIds, chartsQuery.IncludeSubGroups, chartsQuery.Query);
        foreach (var chartInputView in chartsQuery.ChartInputViews)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                ValidateChartInputView(chartInputView);
                var buckets = GetBucketNumber(chartInputView.BucketsCount);
                List<ChartBucketView?>? chartBuckets;
                if (chartInputView.ConnectPropertyId != ConnectProperty.None)
                {
                    chartBuckets = await GetChartForConnectPropertiesAsync(context, buckets, chartInputView, deviceFilter, externalNow, cancellationToken).ConfigureAwait(false);
                    charts.Add(CreateChartDataView(chartBuckets, null));
                    continue;
                }

                var stateProperty = GetAndValidateStateProperty(chartInputView);
                if (stateProperty == null)
                {
                    Log.Warning("Property with id not found {StatePropertyId}", chartInputView.StatePropertyId);
                    charts.Add(null);
                    continue;
                }

                if (stateProperty.Type == null)
                {
                    Log.Warning("Property with id {StatePropertyId} has undefined type", stateProperty.Id);
                    charts.Add(null);
                    continue;
                }

                cancellationToken.ThrowIfCancellationRequested();

                Log.Debug("State property: {StatePropertyId}", stateProperty.Id);

                if (stateProperty.Type.EnumValues != null)
                {
                    chartBuckets = await GetChartForEnumPropertiesAsync(context, stateProperty, buckets, deviceFilter, cancellationToken).ConfigureAwait(false);
                    charts.Add(CreateChartDataView(chartBuckets, stateProperty));
                    continue;
                }

                switch (stateProperty.Type.Type)
                {
                    case PropertyType.@string:
                    case PropertyType.StringUppercase:
                    case PropertyType.boolean:
                    case PropertyType.ConnectionStatus:
                        chartBuckets = await GetChartForStringAndBooleanPropertiesAsync(context, stateProperty, buckets, deviceFilter, cancellationToken).ConfigureAwait(false);
                        charts.Add(CreateChartDataView(chartBuckets, stateProperty));
                        break;
                    case PropertyType.@byte:
                    case PropertyType.SByte:
                    case PropertyType.@short:
                    case PropertyType.integer:
                    case PropertyType.@long:
                    case PropertyType.unsignedlong:
                        chartBuckets = await GetChartForNumericPropertiesAsync(context, stateProperty, buckets, deviceFilter, cancellationToken).ConfigureAwait(false);
                        charts.Add(CreateChartDataView(chartBuckets, stateProperty));
                        break;
                    case PropertyType.@float:
                    case PropertyType.@double:
                        chartBuckets = await GetChartForFloatPropertiesAsync(context, stateProperty, buckets, deviceFilter, cancellationToken).ConfigureAwait(false);
                        charts.Add(CreateChartDataView(chartBuckets, stateProperty));
                        break;
                    case PropertyType.datetime:
                    case PropertyType.date:
                    case PropertyType.time:
                        if (chartInputView.TimeInterval == null)
                        {
                            throw new InvalidArgumentException(ErrorCode.ChartsNullTimeInterval, nameof(chartInputView.TimeInterval), "Null TimeInterval for a DateTime property.");
                        }

                        var timeInterval = chartInputView.TimeInterval.GetValueOrDefault();
                        var timeNow = GetTimeWithOffset(chartInputView.TimeZone, externalNow);
                        var items = await devicesDatabaseService.GetStatePropertyGroupByDateDiffAsync(context, stateProperty.Id, ToDateDiffInterval(timeInterval), timeNow, buckets, deviceFilter, cancellationToken).ConfigureAwait(false);
                        charts.Add(CreateChartDataView(GetChartForDatetimeProperties(stateProperty.Id, items, buckets, timeInterval, timeNow, cancellationToken), stateProperty));
                        break;
                    default:
                        Log.Warning("{PropertyType} type of the property {StatePropertyId} is not supported for charts.", stateProperty.Type.Type, stateProperty.Id);
                        charts.Add(null);
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                throw; // Propagate cancellation
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception thrown processing chart. Null output");
                charts.Add(null);
            }
        }

        return charts;
    }
    #endregion

    #region Private Methods

    private async Task<List<ChartBucketView?>> GetChartForConnectPropertiesAsync(ApplicationDbContext context, int take, ChartInputView chartInputView, DeviceListFilter deviceFilter, DateTimeOffset? externalNow, CancellationToken cancellationToken)
    {
        var buckets = new List<ChartBucketView?>();
        var property = chartInputView.ConnectPropertyId;
        var timeInterval = chartInputView.TimeInterval ?? ChartTimeInterval.Day;
        var timeNow = GetTimeWithOffset(chartInputView.TimeZone, externalNow);
        cancellationToken.ThrowIfCancellationRequested();
        List<(int, int)> items;
        switch (property)
        {
            case ConnectProperty.Status:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.Devices.Status, queryPredicate: t => t.Devices.Status != 0, false, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    if (int.TryParse(item.Item1, out var iResult) && Enum.IsDefined(typeof(DeviceStatus), iResult))
                    {
                        var result = (DeviceStatus)iResult;
                        buckets.Add(new(result.ToString(), item.Item2));
                    }
                    else
                    {
                        buckets.Add(new(OtherBucketName, item.Item2));
                    }
                }

                break;
            case ConnectProperty.DeviceType:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.DeviceTypes.Name, queryPredicate: t => t.DeviceTypes.Name != "", false, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    buckets.Add(new(item.Item1, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.ProtocolAdapter:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.ProtocolAdapters!.Name, queryPredicate: null, true, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    var label = string.IsNullOrEmpty(item.Item1) ? NoPABucketName : item.Item1;
                    buckets.Add(new(label, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.ProtocolInstance:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.ProtocolInstances!.Name, queryPredicate: null, true, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    var label = string.IsNullOrEmpty(item.Item1) ? NoPIBucketName : item.Item1;
                    buckets.Add(new(label, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.ConnectionStatus:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.Devices.ConnectionStatus, queryPredicate: null, false, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    var label = string.IsNullOrEmpty(item.Item1) ? NoPIBucketName : item.Item1;
                    buckets.Add(new(label, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.ComplianceStatus:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.Devices.ComplianceStatus, queryPredicate: null, false, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    var label = string.IsNullOrEmpty(item.Item1) ? NoPIBucketName : item.Item1;
                    buckets.Add(new(label, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.NewFirmwareAvailable:
                foreach (var item in await devicesDatabaseService.GetCountByPropertyAsync(context, t => t.Devices.NewFirmwareAvailable, queryPredicate: null, false, take, deviceFilter, cancellationToken).ConfigureAwait(false))
                {
                    var label = string.IsNullOrEmpty(item.Item1) ? NoPIBucketName : item.Item1;
                    buckets.Add(new(label, item.Item2));
                }

                AddOtherLabel(buckets, take);

                break;
            case ConnectProperty.ApprovalDate:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.ApprovalDate, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            case ConnectProperty.DiscoverDate:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.DiscoverDate, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            case ConnectProperty.LastUpdate:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.LastUpdate, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            case ConnectProperty.LastSeenTime:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.LastSeenTime, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            case ConnectProperty.LastConnectionCheckTime:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.LastConnectionCheckTime, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            case ConnectProperty.LastConnectionUpdateTime:
                items = await devicesDatabaseService.GetCountByDateTimePropertyAsync(context, t => t.Devices.LastConnectionUpdateTime, ToDateDiffInterval(timeInterval), timeNow, take, deviceFilter, cancellationToken).ConfigureAwait(false);
                buckets = GetChartForDatetimeProperties(property.ToString(), items, take, timeInterval, timeNow, cancellationToken);
                break;
            default:
                throw new InvalidArgumentException(ErrorCode.ChartsInvalidOrNullProperty, nameof(property), "Invalid Connect property '" + property + "'");
        }

        Log.Debug("Created {BucketsCount} chart buckets for Connect property {S}", buckets.Count, property.ToString());

        return buckets;
    }

    private async Task<List<ChartBucketView?>> GetChartForEnumPropertiesAsync(ApplicationDbContext context, ProfileProperty property, int take, DeviceListFilter deviceFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var buckets = new List<ChartBucketView?>();
        var databaseCounts = (await devicesDatabaseService.GetStatePropertyGroupByCountAsync(context, property!.Id, deviceFilter, take, cancellationToken).ConfigureAwait(false))
            .ToDictionary(x => x.Item1 ?? "9280fab9-c27a-4358-84f4-52e2999e2d0a", x => x.Item2); // Using a GUID to avoid null key exceptions
        for (var i = 0; i < property.Type!.EnumValues!.Values.Count; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var key = property.Type.EnumValues.Values[i];
            if (string.IsNullOrWhiteSpace(key))
            {
                continue;
            }

            if (databaseCounts.TryGetValue(key, out var count))
            {
                // Remove the value, at the end we should only have values which are not found in the EnumValues of the property
                databaseCounts.Remove(key);
            }

            var label = key;
            if (property.Type.EnumValues.Labels.Any())
            {
                label = property.Type.EnumValues.Labels[i];
            }

            buckets.Add(new()
            {
                Label = label,
                Count = count
            });
        }

        if (databaseCounts.Count > 0)
        {
            buckets.Add(new()
            {
                Label = OtherBucketName,
                Count = databaseCounts.Values.Sum()
            });
        }

        Log.Debug("Created {BucketsCount} chart buckets for enum property {PropertyId}", buckets.Count, property.Id);

        return buckets;
    }

    private async Task<List<ChartBucketView?>> GetChartForStringAndBooleanPropertiesAsync(ApplicationDbContext context, ProfileProperty property, int take, DeviceListFilter deviceFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var buckets = (await devicesDatabaseService.GetStatePropertyGroupByCountAsync(context, property.Id, deviceFilter, take, cancellationToken).ConfigureAwait(false))
            .Select(item => new ChartBucketView(item.Item1, item.Item2)).ToList();
        AddOtherLabel(buckets, take);
        Log.Debug("Created {BucketsCount} chart buckets for string/bool property {PropertyId}", buckets.Count, property.Id);

        return buckets;
    }

    private async Task<List<ChartBucketView?>> GetChartForFloatPropertiesAsync(ApplicationDbContext context, ProfileProperty property, int numberOfBuckets, DeviceListFilter deviceFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var result = new List<ChartBucketView?>();
        var stat = await devicesDatabaseService.GetDoubleStatePropertyStatAsync(context, property.Id, deviceFilter, cancellationToken).ConfigureAwait(false);
        if (stat.count < 1)
        {
            Log.Warning("No values found for float property {PropertyId}", property.Id);
            return result;
        }

        Log.Debug("Float chart with {StatCount} elements", stat.count);
        if (stat.distinctCount == 1)
        {
            Log.Debug("Float chart with one distinct value");
            result.Add(new()
            {
                Count = stat.count,
                StartValue = (decimal)stat.minValue,
                EndValue = (decimal)stat.minValue,
                Label = $"{(decimal)stat.minValue}"
            });
        }
        else if (stat.distinctCount == 2)
        {
            Log.Debug("Float chart with two distinct values");
            var intResult = await devicesDatabaseService.GetDoubleStatePropertyDistributionAsync(context, property.Id, deviceFilter, 2, stat.minValue, stat.maxValue - stat.minValue, cancellationToken).ConfigureAwait(false);
            if (intResult.Count != 2)
            {
                throw new("Unexpected numeric distribution response");
            }

            result.Add(new()
            {
                Count = intResult[0],
                StartValue = (decimal)stat.minValue,
                EndValue = (decimal)stat.minValue,
                Label = $"{(decimal)stat.minValue}"
            });
            result.Add(new()
            {
                Count = intResult[1],
                StartValue = (decimal)stat.maxValue,
                EndValue = (decimal)stat.maxValue,
                Label = $"{(decimal)stat.maxValue}"
            });
        }
        else
        {
            if (numberOfBuckets > stat.distinctCount)
            {
                numberOfBuckets = stat.distinctCount;
            }

            var floatStep = CalculateStepForDoubleProperties(numberOfBuckets, stat.maxValue, stat.minValue);
            Log.Debug("Step size {Step} ", floatStep);
            while (numberOfBuckets > 2 && stat.maxValue < stat.minValue + (floatStep * (numberOfBuckets - 1)))
            {
                numberOfBuckets--;
            }

            var distribution = await devicesDatabaseService.GetDoubleStatePropertyDistributionAsync(context, property.Id, deviceFilter, numberOfBuckets, stat.minValue, floatStep, cancellationToken).ConfigureAwait(false);
            if (distribution.Count != numberOfBuckets)
            {
                throw new("Unexpected float distribution response");
            }

            for (var i = 0; i < numberOfBuckets; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Log.Debug("Next step ");
                var minValue = stat.minValue + floatStep * i;
                var maxValue = i == numberOfBuckets - 1 ? stat.maxValue : stat.minValue + floatStep * (i + 1);
                result.Add(new()
                {
                    Count = distribution[i],
                    StartValue = (decimal)minValue,
                    EndValue = (decimal)maxValue,
                    Label = $"{minValue}..{maxValue}"
                });
            }
        }

        Log.Debug("Created {ResultCount} chart buckets for numeric float property {PropertyId}", result.Count, property.Id);

        return result;
    }

    private async Task<List<ChartBucketView?>> GetChartForNumericPropertiesAsync(ApplicationDbContext context, ProfileProperty property, int numberOfBuckets, DeviceListFilter deviceFilter, CancellationToken cancellationToken)
    {
        var result = new List<ChartBucketView?>();
        var stat = await devicesDatabaseService.GetDecimalStatePropertyStatAsync(context, property.Id, deviceFilter, cancellationToken).ConfigureAwait(false);
        if (stat.count < 1)
        {
            Log.Warning("No values found for integer property {PropertyId}", property.Id);
            return result;
        }

        Log.Debug("Integer chart with {StatCount} elements", stat.count);
        if (stat.distinctCount == 1)
        {
            Log.Debug("Integer chart with one value");
            result.Add(new()
            {
                Count = stat.count,
                StartValue = stat.minValue,
                EndValue = stat.minValue,
                Label = stat.minValue.ToString()
            });
        }
        else if (stat.distinctCount == 2)
        {
            Log.Debug("Integer chart with two values");
            var intResult = await devicesDatabaseService.GetDecimalStatePropertyDistributionAsync(context, property.Id, deviceFilter, 2, stat.minValue, stat.maxValue - stat.minValue, cancellationToken).ConfigureAwait(false);
            if (intResult.Count != 2)
            {
                throw new("Unexpected numeric distribution response");
            }

            result.Add(new()
            {
                Count = intResult[0],
                StartValue = stat.minValue,
                EndValue = stat.minValue,
                Label = stat.minValue.ToString()
            });
            result.Add(new()
            {
                Count = intResult[1],
                StartValue = stat.maxValue,
                EndValue = stat.maxValue,
                Label = stat.maxValue.ToString()
            });
        }
        else
        {
            if (numberOfBuckets > stat.distinctCount)
            {
                numberOfBuckets = stat.distinctCount;
            }

            var maxValue = stat.maxValue;
            var minValue = stat.minValue;
            var step = Math.Ceiling((maxValue - minValue) / numberOfBuckets);
            var distribution = await devicesDatabaseService.GetDecimalStatePropertyDistributionAsync(context, property.Id, deviceFilter, numberOfBuckets, minValue, step, cancellationToken).ConfigureAwait(false);
            if (distribution.Count != numberOfBuckets)
            {
                throw new("Unexpected int distribution response");
            }

            var start = minValue;
            for (var i = 0; i < numberOfBuckets; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var end = i == numberOfBuckets - 1 ? maxValue : start + step - decimal.One;
                result.Add(new()
                {
                    Count = distribution[i],
                    StartValue = start,
                    EndValue = end,
                    Label = $"{start}..{end}"
                });

                start += step;
            }

            Log.Debug("Created {ResultCount} chart buckets for integer numeric property {PropertyId}", result.Count, property.Id);
        }

        return result;
    }

    private static double CalculateStepForDoubleProperties(int take, double maxValue, double minValue)
    {
        var step = (maxValue - minValue) / take;
        var exponent = Math.Floor(Math.Log10(step));
        var exponentialValue = Math.Pow(10, exponent);
        var result = step / exponentialValue + 0.5;
        if (result > 5)
        {
            result = 10;
        }
        else if (result > 2)
        {
            result = 5;
        }
        else if (result > 1)
        {
            result = 2;
        }

        return result * exponentialValue;
    }

    private static int GetBucketNumber(int? inputCount)
    {
        var buckets = DefaultTake;
        if (inputCount > 0 && inputCount < MaxTake)
        {
            buckets = inputCount.Value;
        }
        else if (inputCount >= MaxTake)
        {
            buckets = MaxTake;
        }

        return buckets;
    }

    private static void ValidateChartInputView(ChartInputView? chartInputView)
    {
        if (chartInputView is null)
        {
            throw new InvalidArgumentException(ErrorCode.ChartsNullInputView, nameof(chartInputView), "Null chart input view");
        }

        if (chartInputView.BucketsCount is > MaxTake or <= 0)
        {
            throw new InvalidArgumentException(ErrorCode.ChartsInvalidBucketsCount, nameof(chartInputView.BucketsCount), $"Charts bucket count must lie between one and {MaxTake}");
        }
    }

    private ProfileProperty? GetAndValidateStateProperty(ChartInputView chartInputView)
        => chartInputView.ConnectPropertyId != ConnectProperty.None ? null : deviceTypesInMemoryService.GetProfilePropertyById(chartInputView.StatePropertyId);

    private static DateTimeOffset GetTimeWithOffset(string? timeZone, DateTimeOffset? externalNow)
    {
        if (timeZone is null)
        {
            return externalNow ?? DateTimeOffset.Now;
        }

        if (!DateTimeOffset.TryParseExact(timeZone, "zzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out var offset)
            && !DateTimeOffset.TryParseExact(timeZone, "zz", CultureInfo.InvariantCulture, DateTimeStyles.None, out offset)
            && !DateTimeOffset.TryParseExact(timeZone, "%z", CultureInfo.InvariantCulture, DateTimeStyles.None, out offset))
        {
            throw new InvalidArgumentException(ErrorCode.InvalidUtcTimezoneOffset, nameof(timeZone), "Invalid UTC timezone offset '" + timeZone + "'");
        }

        return externalNow.HasValue ? externalNow.Value.ToOffset(offset.Offset) : DateTimeOffset.UtcNow.ToOffset(offset.Offset);
    }

    private static List<ChartBucketView?> GetChartForDatetimeProperties(string label, IReadOnlyList<(int, int)> items, int take, ChartTimeInterval timeInterval, DateTimeOffset now, CancellationToken cancellationToken)
    {
        var buckets = new List<ChartBucketView?>();
        var itemsQueue = new Queue<(int, int)>(items);
        if (items.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var item = itemsQueue.Dequeue();
            var diff = item.Item1;
            var (minTime, maxTime) = GetTimeIntervalRange(timeInterval, now, diff);

            buckets.Add(new(label, item.Item2, minTime, maxTime));
            for (var i = 1; i < take; i++)
            {
                diff++;
                (minTime, maxTime) = GetTimeIntervalRange(timeInterval, now, diff);
                if (itemsQueue.Count > 0 && itemsQueue.Peek().Item1 == diff)
                {
                    item = itemsQueue.Dequeue();
                    buckets.Add(new(label, item.Item2, minTime, maxTime));
                }
                else
                {
                    buckets.Add(new(label, 0, minTime, maxTime));
                }
            }

            if (itemsQueue.Count > 0)
            {
                maxTime = GetTimeIntervalRange(timeInterval, now, diff + 1).Item2;

                buckets.Add(new(label, itemsQueue.Select(i => i.Item2).Sum(), null, maxTime));
            }
        }

        return buckets;
    }

    private static (DateTimeOffset, DateTimeOffset) GetTimeIntervalRange(ChartTimeInterval timeInterval, DateTimeOffset now, int diff)
    {
        DateTimeOffset minTime, maxTime;

        switch (timeInterval)
        {
            case ChartTimeInterval.Second:
                minTime = now.Subtract(TimeSpan.FromSeconds(diff));
                minTime = new(minTime.Year, minTime.Month, minTime.Day, minTime.Hour, minTime.Minute, minTime.Second, minTime.Offset);
                maxTime = minTime.AddSeconds(1);
                break;
            case ChartTimeInterval.Minute:
                minTime = now.Subtract(TimeSpan.FromMinutes(diff));
                minTime = new(minTime.Year, minTime.Month, minTime.Day, minTime.Hour, minTime.Minute, 0, minTime.Offset);
                maxTime = minTime.AddMinutes(1);
                break;
            case ChartTimeInterval.Hour:
                minTime = now.Subtract(TimeSpan.FromHours(diff));
                minTime = new(minTime.Year, minTime.Month, minTime.Day, minTime.Hour, 0, 0, minTime.Offset);
                maxTime = minTime.AddHours(1);
                break;
            case ChartTimeInterval.Day:
                minTime = now.Subtract(TimeSpan.FromDays(diff));
                minTime = new(minTime.Year, minTime.Month, minTime.Day, 0, 0, 0, minTime.Offset);
                maxTime = minTime.AddDays(1);
                break;
            case ChartTimeInterval.Week:
                minTime = now.Subtract(TimeSpan.FromDays((int)now.DayOfWeek));
                minTime = minTime.Subtract(TimeSpan.FromDays(diff * 7));
                minTime = new(minTime.Year, minTime.Month, minTime.Day, 0, 0, 0, minTime.Offset);
                maxTime = minTime.AddDays(7);
                break;
            case ChartTimeInterval.Month:
                minTime = now.AddMonths(-1 * diff);
                minTime = new(minTime.Year, minTime.Month, 1, 0, 0, 0, minTime.Offset);
                maxTime = minTime.AddMonths(1);
                break;
            case ChartTimeInterval.Year:
                minTime = now.AddYears(-1 * diff);
                minTime = new(minTime.Year, 1, 1, 0, 0, 0, minTime.Offset);
                maxTime = minTime.AddYears(1);
                break;
            default:
                throw new InvalidArgumentException(ErrorCode.ChartsNullTimeInterval, nameof(timeInterval), "Unrecognized time interval '" + timeInterval + "'");
        }

        return (minTime, maxTime.AddMilliseconds(-1));
    }

    private static DateAddDatePart ToDateDiffInterval(ChartTimeInterval chartTimeInterval)
    {
        return chartTimeInterval switch
               {
                   ChartTimeInterval.Second => DateAddDatePart.Second,
                   ChartTimeInterval.Minute => DateAddDatePart.Minute,
                   ChartTimeInterval.Hour => DateAddDatePart.Hour,
                   ChartTimeInterval.Day => DateAddDatePart.Day,
                   ChartTimeInterval.Week => DateAddDatePart.Week,
                   ChartTimeInterval.Month => DateAddDatePart.Month,
                   ChartTimeInterval.Year => DateAddDatePart.Year,
                   _ => throw new ArgumentOutOfRangeException(nameof(chartTimeInterval), chartTimeInterval, null)
               };
    }

    private static void AddOtherLabel(IReadOnlyList<ChartBucketView?> buckets, int take)
    {
        if (buckets.Count > take) // Add label to the last bucket
        {
            buckets[take]!.Label = OtherBucketName;
        }
    }

    internal static ChartDataView CreateChartDataView(IReadOnlyList<ChartBucketView?> buckets, ProfileProperty? profileProperty)
        => new()
        {
            Buckets = buckets.ToList(),
            ProfileProperty = profileProperty is not null ? new ProfilePropertyView(profileProperty) : null
        };

    #endregion Private Methods
}
