/*
 * Turns a set of device views into the header list and string rows of a device report. OnSetData
 * first prefixes the type name of each deactivated device with a translated label. It then passes
 * the distinct extra property names and every device's property collection to ComputeHeaders, and
 * only afterwards builds the rows, whose width follows IncludedProperties. Each row starts with
 * the device id and name. The remaining cells come either from a public member of DeviceView found
 * by reflection, or from the device's keyed property collection with unit conversion applied.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.UnitConversion;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Reflection;

namespace Dratavo.Connect.ManagementServer.Services.DocGeneration
{
    public class ReportBuilderDeviceView : ReportBuilderDeviceBase<DeviceView>
    {
        public ReportBuilderDeviceView(IDeviceTypesInMemoryService deviceTypesInMemoryService, ITranslationService translationService, IPropertyConversionService propertyConversionService)
            : base(deviceTypesInMemoryService, translationService, propertyConversionService)
        {
        }

        protected override void OnSetData(MeasurementSystemConfig measurementSystemConfig,
            MeasurementSystem? userPreferredMeasurementSystem, IEnumerable<DeviceView> deviceViews,
            List<string> includedNoIndexProperties, int? utcOffset)
        {
            // The label is looked up once and reused for every deactivated device in the loop
            // below.
            TranslationService.TryGetTranslatedValue("deactivated_type", out var deleted, null);
            foreach (var deviceView in deviceViews)
            {
                if (deviceView.DeactivatedType == true)
                {
                    // A deactivated device whose type is Pump is shown under "(label) Pump", where
                    // label is the translated text.
                    deviceView.DeviceTypeName = "(" + deleted + ") " + deviceView.DeviceTypeName;
                }
            }
            // Distinct drops repeated names so no extra column appears twice, and a null list
            // stays null instead of throwing here.
            var nonIndexPropertiesNames = includedNoIndexProperties?.Distinct().ToList();
            var propertyCollections = deviceViews.Select(x => x.Properties).ToList();
            ComputeHeaders(nonIndexPropertiesNames, "synthetic#device_name", propertyCollections, measurementSystemConfig, userPreferredMeasurementSystem);
            ComputeDataFromDeviceViews(deviceViews, measurementSystemConfig, userPreferredMeasurementSystem);
        }

        private void ComputeDataFromDeviceViews(IEnumerable<DeviceView> devices, MeasurementSystemConfig measurementSystemConfig, MeasurementSystem? userPreferredMeasurementSystem)
        {
            Data = [];

            foreach (var item in devices)
            {
                // Two fixed leading cells, id and name, come before the included properties, so
                // three included properties give a row of five cells.
                var device = new string[IncludedProperties.Count + 2];
                device[0] = item.Id.ToString();
                AdjustColumnType(0, typeof(int), string.Empty);
                device[1] = item.Name;
                AdjustColumnType(1, typeof(string), item.Name);
                var indexCounter = 2;

                foreach (var includedProperty in IncludedProperties)
                {
                    // Names containing "#" refer to entries of the keyed property collection.
                    // Other names are resolved case-insensitively as public instance members of
                    // DeviceView itself.
                    if (!includedProperty.Contains("#"))
                    {
                        var property = item.GetType().GetProperty(includedProperty, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                        var value = ConvertToString(property.GetValue(item));
                        AdjustColumnType(indexCounter, property.PropertyType, value);
                        device[indexCounter++] = value;
                    }
                    else
                    {
                        var propertyValue = GetPropertyValue(item.Properties, includedProperty, measurementSystemConfig, userPreferredMeasurementSystem);
                        AdjustColumnTypeSize(indexCounter, propertyValue);
                        device[indexCounter++] = propertyValue;
                    }
                }

                Data.Add(device);
            }
        }

        /// <summary>
        /// ComplianceStatus values are written as their enum name split at case changes, with "-"
        /// as the separator. Every other value falls back to the base conversion.
        /// </summary>
        protected override string ConvertToString(object value)
        {
            if (value is ComplianceStatus complianceStatusValue)
            {
                return complianceStatusValue.ToString().SplitPascalOrCamelCase("-");
            }

            return base.ConvertToString(value);
        }
    }
}
