namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    /// <summary>
    /// Defines a property of a profile, the schema its state properties are built from
    /// </summary>
    public interface IProfileProperty : IProperty
    {
    }
}
