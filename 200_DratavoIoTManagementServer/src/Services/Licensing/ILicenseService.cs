using System.Net;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.Licensing;

/// <summary>
/// Most members are synchronous and take the caller's database context. Registration and sync go
/// out to a license server and are asynchronous.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Registers a license on a remote license server.
    /// Sets it to the current license in the database if it has not already been set.
    /// </summary>
    /// <param name="applicationDbContext">The applicationDbContext for accessing the database.</param>
    /// <param name="registrationCode">The registration code used to register/validate the license code with the redirector.</param>
    /// <returns>The set license.</returns>
    Task<LicenseView> RegisterLicenseAsync(ApplicationDbContext applicationDbContext, string registrationCode);

    /// <summary>
    /// Gets all the licenses from the database.
    /// </summary>
    /// <param name="databaseContext">The database context used for accessing the database.</param>
    /// <param name="sortProperty">The name of the entity class attribute to sort on.</param>
    /// <param name="sortAsc">Indicates whether the sort is in ascending or descending order (when true it's in ascending order, false otherwise).</param>
    /// <param name="skip">The number of licenses to skip at the beginning.</param>
    /// <param name="take">The number of licenses to fetch after the skipped ones.</param>
    /// <returns>The paginated licenses.</returns>
    PaginatedItems<LicenseView> GetLicenses(ApplicationDbContext databaseContext, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Enables a license by license id and disables all other licenses.
    /// </summary>
    /// <param name="databaseContext">The database context to use for accessing the database.</param>
    /// <param name="licenseId">The unique identifier of the license to enable.</param>
    void EnableLicenseById(ApplicationDbContext databaseContext, int licenseId);

    /// <summary>
    /// Gets the currently enabled license under a license server or redirector.
    /// </summary>
    /// <param name="databaseContext">The database context with access to the database.</param>
    /// <returns>The enabled license.</returns>
    LicenseView GetEnabledLicense(ApplicationDbContext databaseContext);

    /// <summary>
    /// Deletes license from database based on license id.
    /// </summary>
    /// <param name="databaseContext">The database context with access to the database.</param>
    /// <param name="id">License id for deleting license from database.</param>
    void DeleteLicenseById(ApplicationDbContext databaseContext, int id);

    /// <summary>
    /// Queries the license server for license information and updates license in database.
    /// </summary>
    /// <param name="databaseContext">The database context with access to the database.</param>
    /// <param name="id">License id for updating license.</param>
    Task SyncLicenseByIdAsync(ApplicationDbContext databaseContext, int id);

    /// <summary>
    /// Add Offline License to database
    /// </summary>
    /// <param name="databaseContext">The database context with access to the database.</param>
    /// <param name="licenseFile">The license file to be added</param>
    ValueTask<License> AddOfflineLicense(ApplicationDbContext databaseContext, FileView licenseFile);

    /// <summary>
    /// Updates that the end user license agreement (EULA) has been accepted.
    /// </summary>
    /// <param name="databaseContext">Database context used to access and persist end user license agreement information.</param>
    void AcceptEndUserLicenseAgreement(ApplicationDbContext databaseContext);

    /// <summary>
    /// Gets the end user license agreement file contents
    /// </summary>
    /// <param name="databaseContext">The database context with access to the SoftwareOptions table.</param>
    /// <returns>A byte containing all </returns>
    string GetEndUserLicenseAgreement(ApplicationDbContext databaseContext);

    /// <summary>
    /// Checks if the end user license agreement (EULA) has been accepted.
    /// </summary>
    /// <param name="databaseContext">Database context used to query the end user license agreement.</param>
    /// <returns>
    /// A bool indicating whether the end user license agreement has been accepted:
    /// <list type="bullet">
    /// <item><term>true</term><description>End user license agreement has been accepted.</description></item>
    /// <item><term>false</term><description>End user license agreement has not been accepted.</description></item>
    /// </list>
    /// </returns>
    bool EndUserLicenseAgreementHasBeenAccepted(ApplicationDbContext databaseContext);
    /// <summary>
    /// Builds the product information view from the database.
    /// </summary>
    ProductInformationView GetProductInformationView(ApplicationDbContext context);
    /// <summary>
    /// The key lookup receives the remote address and a local-request flag, so the result can
    /// depend on where the request came from.
    /// </summary>
    Task<string> GetLocationServicesKeyAsync(ApplicationDbContext context, IPAddress remoteEndpoint, bool isLocalRequest);
    /// <summary>
    /// Product information read through the database context.
    /// </summary>
    DratavoProductInformationView GetDratavoProductInformation(ApplicationDbContext databaseContext);

    /// <summary>
    /// Updates license (active) to false if expired
    /// </summary>
    /// <param name="dbContext">The database context used for retrieving license</param>
    /// <param name="id">License ID to check the expiration</param>
    void UpdateLicenseStatusIfExpiredAsync(ApplicationDbContext dbContext, int id);
}
