namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Application Extensions
    /// </summary>
    public enum ApplicationExtensionLkUp
    {
        /// <summary>
        /// Application extension with key value  as "SCIM.URL"
        /// </summary>
        SCIMBASEURL = 1,

        /// <summary>
        /// Application extension with key value  as "SCIM.AUTH.URL"
        /// </summary>
        SCIMSERVERAUTHORIZATIONURL = 2,

        /// <summary>
        /// Application extension with key value  as "Salesforce.ProductId"
        /// </summary>
        SALESFORCEPRODUCTID = 3,

        /// <summary>
        /// Application extension with key value  as "Version"
        /// </summary>
        VERSION = 4,

        /// <summary>
        /// Application extension with key value  as "LogoutEndpoint"
        /// </summary>
        LOGOUTENDPOINT = 5,

        /// <summary>
        /// Application extension with key value  as "XsightMobiControlMapping"
        /// </summary>
        XsightMobiControlMapping = 6,

        /// <summary>
        /// Application extension with key value  as "MetadataExchangeUri"
        /// </summary>
        METADATAEXCHANGEURI = 7,
    }
}
