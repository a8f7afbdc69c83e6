/*
 * Name and Url pair, both plain strings; Url is not parsed or checked.
 */
namespace Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping
{
    public class XsightManagementServer
    {
        #region Properties

        public string Name { get; set; }
        public string Url { get; set; }
        #endregion
    }
}
