/*
 * Key/value configuration pair; the parameterless constructor lets it be created empty and filled
 * through the setters.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class ApplicationConfig
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ApplicationConfig()
        { }

        public ApplicationConfig(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
