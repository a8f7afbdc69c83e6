using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Net;

namespace Dratavo.Connect.ManagementServer.Services.Licensing;

/// <summary>
/// Registers, syncs and enables licenses and tracks EULA acceptance.
/// </summary>
public interface ILicenseService
{
    /// <summary>
    /// Adds the license to the local database and returns its GUID for further usage.
    /// </summary>
    /// <param name="applicationDbContext">Source ApplicationDBContext reference.</param>
    /// <param name="registrationCode">Registration code of the new license.</param>
    /// <returns>A standard ResultView with the new License's GUID.</returns>
    Task<LicenseView> RegisterLicenseAsync(ApplicationDbContext applicationDbContext, string registrationCode);

    /// <summary>
    /// Gets all licenses in the form of a paginated items collection. Handles sorting and pagination.
    /// </summary>
    /// <param name="databaseContext">Active session of the ApplicationDBContext.</param>
    /// <param name="sortProperty">Name of the property to sort.</param>
    /// <param name="sortAsc">True if sorting ascending.</param>
    /// <param name="skip">Quantity of entries to be skipped.</param>
    /// <param name="take">Quantity of entries to be read.</param>
    /// <returns>Paginated items collection.</returns>
    PaginatedItems<LicenseView> GetLicenses(ApplicationDbContext databaseContext, string sortProperty, bool sortAsc, int skip, int take);

    /// <summary>
    /// Enables a license already stored in the local database. Database modifications only, doesn't check for anything.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <param name="licenseId">Id of the license to enable.</param>
    void EnableLicenseById(ApplicationDbContext databaseContext, int licenseId);

    /// <summary>
    /// Gets the currently enabled license.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <returns>Enabled license.</returns>
    LicenseView GetEnabledLicense(ApplicationDbContext databaseContext);

    /// <summary>
    /// Deletes a License by its Id.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <param name="id">Id of the license to delete.</param>
    void DeleteLicenseById(ApplicationDbContext databaseContext, int id);

    /// <summary>
    /// Synchronizes a license with the license server if it has
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <param name="id">Id of the license to sync.</param>
    Task SyncLicenseByIdAsync(ApplicationDbContext databaseContext, int id);

    /// <summary>
    /// Adds a license in xml format using an uploaded file, handles validation and deserialization. To be used on Offline mode.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <param name="licenseFile">The uploaded file's fileview.</param>
    /// <returns>A standard ResultView with the new License's GUID.</returns>
    ValueTask<License> AddOfflineLicense(ApplicationDbContext databaseContext, FileView licenseFile);

    /// <summary>
    /// Marks the End User License Agreement in the database as accepted.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    void AcceptEndUserLicenseAgreement(ApplicationDbContext databaseContext);

    /// <summary>
    /// Gets the End User License Agreement text.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <returns>DRATAVO Connect End User License Agreement text.</returns>
    string GetEndUserLicenseAgreement(ApplicationDbContext databaseContext);

    /// <summary>
    /// Used to verify if the user has already accepted the End User License Agreement.
    /// When false, the End User License Agreement will be sent to be accepted on the welcome page.
    /// </summary>
    /// <param name="databaseContext">Source database context.</param>
    /// <returns>End User License Agreement state, accepted or not.</returns>
    bool EndUserLicenseAgreementHasBeenAccepted(ApplicationDbContext databaseContext);

    /// <summary>
    /// Gets the current product information for the version report.
    /// </summary>
    /// <param name="context">Database context.</param>
    ProductInformationView GetProductInformationView(ApplicationDbContext context);

    /// <summary>
    /// Gets the location services key, requesting one to the license server if required.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="remoteEndpoint">Address of the device requesting the key.</param>
    Task<string> GetLocationServicesKeyAsync(ApplicationDbContext context, IPAddress remoteEndpoint, bool isLocalRequest);

    /// <summary>
    /// Returns Dratavo product information.
    /// </summary>
    DratavoProductInformationView GetDratavoProductInformation(ApplicationDbContext databaseContext);
    /// <summary>
    /// Checks if a license has expired, and updates the its database status to Expired.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="id">License id</param>
    void UpdateLicenseStatusIfExpiredAsync(ApplicationDbContext dbContext, int id);
}
