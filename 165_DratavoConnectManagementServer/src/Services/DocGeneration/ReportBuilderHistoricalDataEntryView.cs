/*
 * Builds the header list and string rows of a historical data report from a set of entry views.
 * Headers are computed first from each entry's property collection. Each row then gets the device
 * id, the entry time and one cell per included property, with every cell read from the keyed
 * property collection with unit conversion.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.UnitConversion;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderHistoricalDataEntryView : ReportBuilderDeviceBase<HistoricalDataEntryView>
    {
        public ReportBuilderHistoricalDataEntryView(IDeviceTypesInMemoryService deviceTypesInMemoryService, ITranslationService translationService, IPropertyConversionService propertyConversionService)
            : base(deviceTypesInMemoryService, translationService, propertyConversionService)
        {
        }


        protected override void OnSetData(MeasurementSystemConfig measurementSystemConfig,
            MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<HistoricalDataEntryView> historicalDataEntryViews,
            List<string> includedNoIndexProperties, int? utcOffset)
        {
            var propertyCollections = historicalDataEntryViews.Select(x => x.Properties).ToList();
            ComputeHeaders(includedNoIndexProperties, "Time", propertyCollections, measurementSystemConfig, userPreferredMeasurementSystem);
            ComputeDataFromHistoricalViews(historicalDataEntryViews, measurementSystemConfig, userPreferredMeasurementSystem);
        }

        private void ComputeDataFromHistoricalViews(IEnumerable<HistoricalDataEntryView> devices, MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem)
        {
            Data = [];

            foreach (var item in devices)
            {
                // Device id and time take the first two cells, so a report with four included
                // properties has rows of six cells.
                var device = new string[IncludedProperties.Count + 2];
                device[0] = item.DeviceId.ToString();
                AdjustColumnType(0, typeof(int), string.Empty);
                // ToOffset keeps the instant and changes only the shown offset: 10:00 at +00:00
                // becomes 12:00 at +02:00 when the request offset is two hours.
                device[1] = item.Time.ToOffset(TimeOffsetOnRequest).ToString();
                AdjustColumnType(1, typeof(DateTimeOffset), string.Empty);
                var indexCounter = 2;

                foreach (var includedProperty in IncludedProperties)
                {
                    // Unlike the device view report, no name is resolved by reflection here; every
                    // included property goes through GetPropertyValue.
                    var propertyValue = GetPropertyValue(item.Properties, includedProperty, measurementSystemConfig, userPreferredMeasurementSystem);
                    AdjustColumnTypeSize(indexCounter, propertyValue);
                    device[indexCounter++] = propertyValue;
                }

                Data.Add(device);
            }
        }
    }
}
