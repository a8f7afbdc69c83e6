/*
 * Wraps a list of ApplicationExtension entries for a mapping request; the constructor demands a
 * list instance but accepts an empty one.
 */
using System.Collections.Generic;

namespace Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping
{
    public class ApplicationExtensionsMappingRequest
    {
        #region Constructors
        public ApplicationExtensionsMappingRequest(List<ApplicationExtension> applicationExtensions)
        {
            // A null list throws ArgumentException whose message text is the parameter name.
            Extension = applicationExtensions ?? throw new System.ArgumentException(nameof(applicationExtensions));
        }

        #endregion

        #region Properties
        public List<ApplicationExtension> Extension { get; private set; }

        #endregion
    }
}
