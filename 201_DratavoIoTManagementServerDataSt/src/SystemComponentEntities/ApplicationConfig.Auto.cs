/*
 * Stores one configuration entry as a string key and a string value; the empty constructor leaves
 * both null, and the two-argument one sets them directly.
 */
using Dratavo.IoT.Common;

namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ApplicationConfig
    {

        public string Key
        {
            get; set;
        }

        public string Value
        {
            get; set;
        }

        public ApplicationConfig()
        {

        }

        public ApplicationConfig(string key, string value)
        {
            Key = key;
            Value = value;
        }

    }

}
