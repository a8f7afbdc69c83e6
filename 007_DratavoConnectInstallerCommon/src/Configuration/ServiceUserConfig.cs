/*
 * Builds a service user setting from a key-value map. The constructor is private, so Create is the
 * only way to get one.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    public class ServiceUserConfig
    {
        private ServiceUserConfig()
        {
        }

        public static ServiceUserConfig Create(Dictionary<string, string> config)
        {
            // Without ServiceUsername there is no user setting and null is returned. A missing
            // group just stays null.
            if (!config.TryGetValue("ServiceUsername", out string username))
            {
                return null;
            }

            config.TryGetValue("ServiceUserGroup", out string group);
            config.TryGetValue("ServiceUserCreateIfNotExist", out string createIfNotExist);

            // CreateIfNotExist is true only when the value parses as boolean true, so "true" in
            // any letter case counts, and a missing value or "yes" gives false.
            var serviceUserConfig = new ServiceUserConfig
            {
                Username = username,
                Group = group,
                CreateIfNotExist = bool.TryParse(createIfNotExist, out var createIfNotExistPrs) && createIfNotExistPrs
            };

            return serviceUserConfig;
        }

        public string Username { get; set; }
        public string Group { get; set; }
        public bool CreateIfNotExist { get; set; }
    }
}
