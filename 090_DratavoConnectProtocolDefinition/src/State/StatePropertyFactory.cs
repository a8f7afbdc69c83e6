/*
 * Creates a state property for one concrete instance of a profile property. It copies the
 * profile's name, type and inheritance flags and attaches the instance id and current value.
 */
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.ProtocolDefinitions.Models.Profile;
using Dratavo.Connect.ProtocolDefinitions.Models.State;

namespace Dratavo.Connect.ProtocolDefinitions.Loader.State;

public class StatePropertyFactory : IStatePropertyFactory
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// LongName is computed by PropertyHelper from the instance id and the profile's long name,
    /// while Name stays the profile's own. Id is the given instance id; the profile property's id
    /// goes to ProfilePropertyId.
    /// </summary>
    public StateProperty Create(string id, IProfileProperty profileProperty, string value)
    {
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
            Overrides = profileProperty.Overrides
        };
    }
}
