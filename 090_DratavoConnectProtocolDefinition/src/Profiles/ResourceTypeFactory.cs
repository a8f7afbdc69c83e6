/*
 * Derives a resource type description for simple data types only. Unit and display metadata plus
 * the readable and writable flags are copied, and the property type is taken from the simple type.
 * An enum or range constraint becomes values through the replaceable EnumFactory and RangeFactory,
 * and any non-simple data type yields null.
 */
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.SemanticEngine.Models.Data;
using System;
using System.Linq;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.Profiles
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

        public ResourceType Create(IDataType dataType, bool readable, bool writable)
        {
            if (dataType is not ISimpleDataType simpleDataType)
            {
                // Struct, array and dictionary types get no resource type, so a compound profile
                // property's top-level Type stays null.
                return null;
            }

            var resourceType = new ResourceType
            {
                UnitOfMeasure = dataType.UnitOfMeasure,
                PreferredImperialUnits = dataType.PreferredImperialUnits,
                PreferredMetricUnits = dataType.PreferredMetricUnits,
                DisplayPrecision = dataType.DisplayPrecision,
                Readable = readable,
                Writable = writable,
                MaxStringLength = dataType.MaxStringLength,
                StepSize = dataType.StepSize,
            };

            InitForSimpleDataType(resourceType, simpleDataType);
            return resourceType;
        }

        private ResourceType InitForSimpleDataType(ResourceType resourceType, 
            ISimpleDataType simpleDataType)
        {

            resourceType.Type = simpleDataType.PropertyType;
            InitConstraint(resourceType, simpleDataType.SimpleTypeConstraint);
            return resourceType;
        }

        private void InitConstraint(ResourceType resourceType, ISimpleTypeConstraint constraint)
        {
            // Enum constraints are checked first. Labels are optional and passed as null when
            // absent.
            if (constraint is ISimpleTypeEnumConstraint enumConstraint)
            {
                resourceType.EnumValues = EnumFactory.Create(enumConstraint.AvailableValues.ToList(), enumConstraint.AvailableLabels?.ToList());
            }
            else if (constraint is ISimpleTypeRangeConstraint rangeConstraint)
            {
                // RangeFactory throws when max is not greater than min, so a bad range makes the
                // whole property creation fail. A null or other constraint sets neither enum nor
                // range values.
                resourceType.RangeValues = RangeFactory.Create(rangeConstraint.MaxValue, rangeConstraint.MinValue);
            }
        }
    }
}
