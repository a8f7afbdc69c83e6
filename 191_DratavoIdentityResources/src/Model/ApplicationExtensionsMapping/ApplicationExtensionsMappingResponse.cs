/*
 * Holds the ApplicationExtension list for a mapping response; the constructor leaves Response
 * null, so check it before iterating.
 */
using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping
{
    public class ApplicationExtensionsMappingResponse
    {
        #region Constructor

        public ApplicationExtensionsMappingResponse()
        {
        }
        #endregion

        #region Properties
        public List<ApplicationExtension> Response { get; set; }
        #endregion
    }
}
