namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Provides access to the Microsoft Graph API.
    /// It stores information for connecting to the Microsoft Graph API in the Management Server,
    /// which is necessary to retrieve the names of the user's roles from their unique identifiers (OIDs).
    /// </summary>
    /// <remarks>
    /// This service specifically targets Azure AD tenants and can retrieve roles from both Azure and directly
    /// from Active Directory (AD). The retrieved roles are used for assigning AD users to user groups in the Management Server.
    /// </remarks>
    public interface IGraphProvider
    {
        /// <summary>
        /// Indcates whether the Graph API is enabled.
        /// </summary>
        bool IsGraphApiEnabled { get; }

        /// <summary>
        /// Initializes the service with the 'ClientId', 'TenantId', and 'ClientSecret' of the Azure AD tenant.
        /// </summary>
        Task InitializeAsync(Database.ApplicationDbContext context);

        /// <summary>
        /// Retrieves the group IDs (roles IDs) associated with a given user ID (OID) from Microsoft Graph API.
        /// Returns an empty list if the user is not a member of any group,
        /// the Graph API is disabled or an S2010 exception occurs in the authentication process. 
        /// </summary>
        /// <param name="userId">The unique identifier for the user in Azure AD.</param>
        Task<List<string>> GetUserGroupsByUserIdAsync(string userId);

        /// <summary>
        /// Resets the connection with Azure using its credentials
        /// </summary>
        void Reset();
    }
}
