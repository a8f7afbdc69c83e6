/*
 * Settable holder for an XsightInstance string, entity id strings and XsightManagementServer
 * entries; both lists start null.
 */
using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping
{
    public class XsightApplicationExtensionDetails
    {
        #region Properties

        public string XsightInstance { get; set; }
        public List<string> MobiControlEntityIds { get; set; }
        public List<XsightManagementServer> XSightManagementServers { get; set; }
        #endregion
    }
}
