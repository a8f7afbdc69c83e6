/*
 * Pairs an action configuration id with a file token string, one pair per instance.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Views
{
    public class ViewActionConfigurationFileTokens
    {

        public int ActionConfigurationId
        {
            get; set;
        }

        public string FileToken
        {
            get; set;
        }

    }

}
