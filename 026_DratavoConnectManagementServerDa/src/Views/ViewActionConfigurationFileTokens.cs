/*
 * View row pairing an action configuration id with one file token.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Views
{
    public class ViewActionConfigurationFileTokens
    {
        public int ActionConfigurationId { get; set; }
        public string FileToken { get; set; }
    }
}
