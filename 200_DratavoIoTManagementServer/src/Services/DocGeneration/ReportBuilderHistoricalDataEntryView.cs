/*
 * Turns a sequence of historical data entries into report rows. Headers are computed first from
 * every entry's property list, with "Time" as the label of the time column, and then each entry
 * becomes one row. A row holds the device id, the entry time and one converted value per included
 * property. Each cell also updates its column's recorded type or size as it is written.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.Services.DeviceTypes;
using Dratavo.IoT.ManagementServer.Services.UnitConversion;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderHistoricalDataEntryView(IDeviceTypesInMemoryService deviceTypesInMemoryService, ITranslationService translationService, IPropertyConversionService propertyConversionService)
        : ReportBuilderDeviceBase<HistoricalDataEntryView>(deviceTypesInMemoryService, translationService, propertyConversionService)
    {
        protected override void OnSetData(MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<HistoricalDataEntryView> historicalDataEntryViews,
            List<string> includedNoIndexProperties, int? utcOffset)
        {
            List<List<PropertyLiteView>> propertyLists = historicalDataEntryViews.Select(x => x.Properties).ToList();
            ComputeHeaders(includedNoIndexProperties, "Time", propertyLists, measurementSystemConfig, userPreferredMeasurementSystem);

            ComputeDataFromHistoricalViews(historicalDataEntryViews, measurementSystemConfig, userPreferredMeasurementSystem);
        }

        private void ComputeDataFromHistoricalViews(IEnumerable<HistoricalDataEntryView> devices, MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem)
        {
            // Replaced on each call, so rows from an earlier call are not kept.
            Data = [];

            const int idColumnIndex = 0;
            const int timeColumnIndex = idColumnIndex + 1;
            // Fixed layout: id at 0, time at 1, properties from 2; with 3 included properties a
            // row has 5 cells, with the properties in cells 2, 3 and 4.
            const int propertyStartIndex = timeColumnIndex + 1;

            foreach (var device in devices)
            {
                var row = new string[IncludedProperties.Count + 2];
                row[idColumnIndex] = device.DeviceId.ToString();
                AdjustColumnType(0, typeof(int), string.Empty);

                // The time is shifted to TimeOffsetOnRequest before it is turned into text.
                row[timeColumnIndex] = device.Time.ToOffset(TimeOffsetOnRequest).ToString();
                AdjustColumnType(1, typeof(DateTimeOffset), string.Empty);

                var col = propertyStartIndex;
                foreach (var property in IncludedProperties)
                {
                    var propertyValue = GetPropertyValue(device.Properties, property, measurementSystemConfig, userPreferredMeasurementSystem);
                    // The column size is updated from the converted value before that value is
                    // stored in the row.
                    AdjustColumnTypeSize(col, propertyValue);
                    row[col++] = propertyValue;
                }

                Data.Add(row);
            }
        }
    }
}
