/*
 * Creates a state property for one instance of a profile property. The identity, type,
 * inheritance, conversion and override fields are copied from the profile property. The instance
 * id, the value and an index-aware long name come from the call.
 */
using Serilog;
using Dratavo.IoT.Common.Definitions.ParsingUtilities;
using Dratavo.IoT.ProtocolDefinitions.Models.Profile;
using Dratavo.IoT.ProtocolDefinitions.Models.State;

namespace Dratavo.IoT.ProtocolDefinitions.Loader.State;

public class StatePropertyFactory : IStatePropertyFactory
{
    private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public StateProperty Create(string id, IProfileProperty profileProperty, string value)
    {
        // The long name is derived from both the instance id and the profile property's long name.
        return new StateProperty
        {
            Id = id,
            LongName = PropertyHelper.GetLongNameWithIndex(id, profileProperty.LongName),
            Name = profileProperty.Name,
            ProfilePropertyId = profileProperty.Id,
            Type = profileProperty.Type,
            Value = value,
            IsInherited = profileProperty.IsInherited,
            HasConversion = profileProperty.HasConversion,
            IsAbstract = profileProperty.IsAbstract,
            IsActionAbstract = profileProperty.IsActionAbstract,
            Overrides = profileProperty.Overrides,
        };        
    }
}
