/*
 * Builds a ResourceType from a simple data type. The type, unit, precision, string length and step
 * fields are copied along with the caller's read and write flags. The constraint then adds either
 * enum values or a range. The enum and range factories are settable properties with default
 * implementations, so either can be replaced before Create runs.
 */
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.SemanticEngine.Models.Data;
using System.Linq;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.Profiles
{
    public class ResourceTypeFactory : IResourceTypeFactory
    {
        public ResourceTypeFactory()
        {
            EnumFactory = new EnumFactory();
            RangeFactory = new RangeFactory();
        }

        public IEnumFactory EnumFactory { get; set; }
        public IRangeFactory RangeFactory { get; set; }

        public ResourceType Create(ISimpleDataType simpleDataType, bool readable, bool writable)
        {
            var resourceType = new ResourceType
            {
                Type = simpleDataType.PropertyType,
                UnitOfMeasure =  simpleDataType.UnitOfMeasure,
                PreferredImperialUnits = simpleDataType.PreferredImperialUnits,
                PreferredMetricUnits = simpleDataType.PreferredMetricUnits,
                DisplayPrecision = simpleDataType.DisplayPrecision,
                Readable = readable,
                Writable = writable,
                MaxStringLength = simpleDataType.MaxStringLength,
                StepSize = simpleDataType.StepSize
            };

            InitConstraint(resourceType, simpleDataType.SimpleTypeConstraint);

            return resourceType;
        }

        /// <summary>
        /// An enum constraint passes its values and, when present, its labels; missing labels go
        /// through as null. A range constraint goes through RangeFactory, which throws when max is
        /// not above min. Any other constraint, including null, leaves both EnumValues and
        /// RangeValues unset.
        /// </summary>
        private void InitConstraint(ResourceType resourceType, ISimpleTypeConstraint constraint)
        {
            switch (constraint)
            {
                case ISimpleTypeEnumConstraint simpleTypeEnumConstraint:
                    resourceType.EnumValues = EnumFactory.Create(
                        simpleTypeEnumConstraint.AvailableValues.ToList(),
                        simpleTypeEnumConstraint.AvailableLabels?.ToList()
                    );
                    break;

                case ISimpleTypeRangeConstraint simpleTypeRangeConstraint:
                    resourceType.RangeValues = RangeFactory.Create(simpleTypeRangeConstraint.MaxValue, simpleTypeRangeConstraint.MinValue);
                    break;
            }
        }
    }
}
