/*
 * Root object of the settings section named by SectionName.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.Services.ResourceManagement
{
    public class ResourcesConfiguration
    {
        public const string SectionName = "resourceMonitor";

        /// <summary>
        /// If a type is listed twice, ResourceMonitor uses the first entry.
        /// </summary>
        public List<ResourceConfiguration> ResourceConfiguration { get; set; }
    }
}
