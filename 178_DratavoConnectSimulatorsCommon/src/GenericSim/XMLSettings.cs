namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// XML mode section of the printer's system settings ("XmlSettings"); nothing reads or sets a
    /// field of it, so it serializes as an empty object.
    /// </summary>
    public class XMLSettings
    {
    }
}
