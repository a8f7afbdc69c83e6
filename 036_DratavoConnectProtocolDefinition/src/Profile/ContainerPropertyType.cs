namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    /// <summary>
    /// Shape of a profile property's data type: a simple value or a container of values
    /// </summary>
    public enum ContainerPropertyType
    {
        Simple,
        Struct,
        Array,
        Dictionary
    }
}
