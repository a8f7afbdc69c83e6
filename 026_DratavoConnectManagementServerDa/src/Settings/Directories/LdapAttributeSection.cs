namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    /// <summary>
    /// Undefined is the zero default.
    /// </summary>
    public enum LdapAttributeSection
    {
        Undefined = 0,
        General = 1,
        Group = 2,
        User = 3,
        // The column default of LdapConfigurationAttributes (0 in the table descriptor) under the name the EF mapping uses.
        CustomAttributes = Undefined
    }
}
