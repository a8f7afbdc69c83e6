/*
 * Holds one package dependency that the appx manifest reader fills from each PackageDependency
 * node.
 */
namespace Dratavo.InfoExtraction.Data.ModernAppInfoExtractionLogic
{
    public class EnterpriseAppDependency
    {
        public string Name { get; set; }

        /// <summary>
        /// Stays null when the dependency node has no Publisher attribute.
        /// </summary>
        public string PublisherId { get; set; }

        public string MinVersion { get; set; }
    }
}
