using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;

namespace Dratavo.IoT.ManagementServer.Services.Database;

/// <summary>
/// Provides methods for managing server-side certificate metadata.
/// </summary>
public interface IDeviceCertificateDatabaseService
{
    /// <summary>
    /// Associate a <see cref="Certificate"/> to a <see cref="IDevice"/>.
    /// </summary>
    /// <param name="dbContext">The DB context.</param>
    /// <param name="device">The <see cref="IDevice"/>.</param>
    /// <param name="certificate">The <see cref="Certificate"/>.</param>
    /// <returns>True if the certificate metadata has been added, otherwise false.</returns>
    Task<bool> AddCertificateMetadataAsync(ApplicationDbContext dbContext, IDevice device, Certificate certificate);

    /// <summary>
    /// Update a <see cref="Certificate"/> to a <see cref="IDevice"/>.
    /// </summary>
    /// <param name="dbContext">The DB context.</param>
    /// <param name="id">The certificate id.</param>
    /// <param name="certificate">The <see cref="Certificate"/>.</param>
    /// <param name="saveChanges">if true, then saves the DB changes applied in <see cref="Database"/> file, otherwise false.</param>
    /// <returns>True if the certificate metadata has been updated, otherwise false.</returns>
    Task<bool> UpdateCertificateMetadataAsync(ApplicationDbContext dbContext, int id, Certificate certificate, bool saveChanges = true);

    /// <summary>
    /// Associate <see cref="Certificate"/> with <see cref="IDevice"/>.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="deviceId">The devices id.</param>
    /// <param name="certificateId">The id of the <see cref="Certificate"/> to be associated.</param>
    /// <param name="device">The <see cref="IDevice"/> does not need to be set, saves having to fetch devices from DB.</param>
    /// <param name="certificate">The <see cref="Certificate"/> does not need to be set, saves having to fetch the certificate from DB.</param>
    /// <param name="saveChanges">Whether to save changes to database.</param>
    /// <returns><see cref="bool"/>.</returns>
    Task<bool> AssociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId, IDevice device = null, Certificate certificate = null, bool saveChanges = true);

    /// <summary>
    /// Un-Associate <see cref="Certificate"/> with <see cref="IDevice"/>.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="deviceId">The devices id.</param>
    /// <param name="certificateId">The certificate is to be unassociated.</param>
    /// <returns><see cref="bool"/>.</returns>
    Task<bool> UnassociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId);

    /// <summary>
    /// Updates the certificate deployment status for a device.
    /// </summary>
    /// <param name="dbContext">The DB context.</param>
    /// <param name="deviceId">The device Id.</param>
    /// <param name="certificateIdList">The list of certificate Ids.</param>
    /// <param name="deploymentStatus">The deployment status.</param>
    /// <param name="deployErrorMessage">The deploy error message.</param>
    /// <returns>Task to support async.</returns>
    Task UpdateDeploymentStatusAsync(ApplicationDbContext dbContext, int deviceId, List<int> certificateIdList, DeploymentStatus deploymentStatus, string deployErrorMessage);

    /// <summary>
    /// Gets the certificate list associated with a given device.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="deviceId">Device Id.</param>
    /// <param name="thumbprint">The certificate thumbprint.</param>
    /// <returns>List of certificate for connection to a given device id.</returns>
    List<Certificate> FetchDeviceCertificatesForDeployment(ApplicationDbContext dbContext, int deviceId, string thumbprint = null);

    /// <summary>
    /// Gets the paginated list of server certificates metadata pushed to a device.
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="deviceId">The ID of the device that the certificates were pushed to.</param>
    /// <param name="sortProperty">Sorting property.</param>
    /// <param name="sortAsc">sort as.</param>
    /// <param name="skip">The number of rows to skip.</param>
    /// <param name="take">THe number of rows to take.</param>
    /// <param name="isDeleted">Indicates whether to return the certificate records of existing or deleted certificates from server.</param>
    /// <returns> Paginated items.</returns>
    PaginatedItems<CertificateHistoryDbView> GetAllCertificateRecords(ApplicationDbContext dbContext, int? deviceId, string sortProperty, bool sortAsc, int skip, int take, bool? isDeleted = null);

    /// <summary>
    /// Removes the metadata of the certificates of the given ids from the database.
    /// Certificates which are still associated with devices will be set to isDeleted = true instead of being removed.
    /// </summary>
    /// <param name="dbContext">DB context.</param>
    /// <param name="certificateIds">The IDs of the certificates to be deleted.</param>
    /// <returns>Marked deleted device certificates.</returns>
    Task<List<Certificate>> DeleteCertificateByIdsAsync(ApplicationDbContext dbContext, int[] certificateIds);

    /// <summary>
    /// Delete the certificates that is marked with IsDeleted.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="certIds">The cert id list to delete.</param>
    /// <returns>The list of certificate thumbprint to be deleted.</returns>
    Task<IList<string>> HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds);

    /// <summary>
    /// Gets associate device from CertTemplateId.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <param name="certTemplateId">Certificate TemplateId.</param>
    /// <returns>List of devices.</returns>
    IEnumerable<int> GetAssociateDeviceFromTemplateId(ApplicationDbContext dbContext, int certTemplateId);

    /// <summary>
    /// Gets device certificates by certificate id list.
    /// </summary>
    /// <param name="context">Database context.</param>
    /// <param name="certificateIds">The list of certificate ids.</param>
    /// <returns>List of certificates.</returns>
    Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, List<int> certificateIds);

    /// <summary>
    /// This method will mark the certificate with IsRenewed [true].
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="cert">The certificate to be updated.</param>
    /// <param name="isRenewed">Flag to mark as renewed.</param>
    /// <param name="saveChanges">If we want to manage the save of changes outside.</param>
    /// <returns>The Task.</returns>
    Task SetCertificateIsRenewed(ApplicationDbContext dbContext, Certificate cert, bool isRenewed, bool saveChanges = true);

    /// <summary>
    /// Returns certificates that are based on the specified template.
    /// </summary>
    /// <param name="dbContext">The DB context.</param>
    /// <param name="certTemplateId">The certificate template Id.</param>
    /// <returns>The list of certificate.</returns>
    Task<List<Certificate>> GetDeviceCertificateByTemplateId(ApplicationDbContext dbContext, int certTemplateId);

    /// <summary>
    /// Get associated devices by certificate ids.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="certIds">The certificate ids.</param>
    /// <returns>The devices.</returns>
    Task<List<IDevice>> GetDevicesByCertificateIds(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Gets the certificate ID's by device ID's.
    /// </summary>
    /// <param name="context">The DB context.</param>
    /// <param name="deviceIds">The ID's that relate to devices.</param>
    /// <returns>The list of certificate ID's that relate to a device ID.</returns>
    Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds);

    /// <summary>
    /// Get the device ids mapped by certificate ids.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="certIds">The certificate ids to search by.</param>
    /// <returns>The dictionary of device ids, mapped by certificate ids.</returns>
    Task<Dictionary<int, List<int>>> GetDeviceIdsByCertificateIds(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Get associations of device and certificates by list of certificate ids.
    /// </summary>
    /// <param name="dbContext">The db context.</param>
    /// <param name="certIds">The certificate ids.</param>
    /// <returns>List of device to certificate association items.</returns>
    Task<List<DeviceToCertificate>> GetDeviceAssociationsByCertificateIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Fetches device certificates eligible for renewal based on the provided template and date criteria.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="templateId">The unique identifier of the certificate template.</param>
    /// <param name="after">The inclusive creation threshold for certificates to be considered for renewal.</param>
    /// <returns>REturn list of certificate ids.</returns>
    Task<List<int>> GetDeviceCertificateIdsForRenewAsync(ApplicationDbContext dbContext, int templateId, DateTimeOffset after);

    /// <summary>
    /// Fetches device certificates eligible for deploy error based on the provided template and error, datetime,
    /// day to retry and certificate type criteria.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="templateId">The unique identifier of the certificate template.</param>
    /// <param name="after">The inclusive creation threshold for certificates to be considered for renewal.</param>
    /// <param name="daysToRetry">days</param>
    /// <returns>The list of certificate ids.</returns>
    Task<List<int>> GetDeviceCertificateIdsForDeployAsync(ApplicationDbContext dbContext, int templateId, DateTimeOffset after, int daysToRetry);

    /// <summary>
    /// Clears the auto deploy date for a list of certificates
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="certIds">The list of certificate IDs.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task ClearCertificatesAutoDeployDateAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Sets the ErrorMessage to the specified message for all certificates in the list of certificate IDs.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="certIds">The list of certificate IDs.</param>
    /// <param name="message">The message to set the ErrorMessage to.</param>
    /// <param name="saveChanges">Whether to save the changes to the database.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SetCertificateErrorMessageAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds, string message, bool saveChanges = true);

    /// <summary>
    /// Updates LastRenewalAttempt, AutoRenewDate and AutoDeployDate daterimes for all certificates
    /// for the given template.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="templateId">The ID of the parent certificate. </param>
    /// <param name="template">The parent template.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task UpdateCertificatesRenewalDatesAsync(ApplicationDbContext context, int templateId, CertificateTemplate template);

    /// <summary>
    /// Calculates when a certificate is due to be renewed and when it should be permitted to
    /// be deployed to devices.
    /// </summary>
    /// <param name="template">The parent (context) certificate.</param>
    /// <param name="originalCertExpiry">The expiry date of the original certificate.</param>
    /// <param name="generatedCertExpiry">The expiry date of the generated certificate.</param>
    /// <param name="autoRenewDate">The auto renew date.</param>
    /// <param name="autoDeployDate">The auto deploy date.</param>
    void CalculateAutoRenewalDates(
        CertificateTemplate template,
        DateTimeOffset generatedCertExpiry,
        DateTimeOffset? originalCertExpiry,
        out DateTimeOffset? autoRenewDate,
        out DateTimeOffset? autoDeployDate);

    /// <summary>
    /// Gets the number of rows  to truncate from the certificate history table by calculating how many rows need
    /// to be deleted to remove rows older than the specified max age and to ensure table size is under specified max size.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="maxHistoryAge">The age that rows should be removed if older than.</param>
    /// <param name="maxHistorySize">The maximum size of the table (in MB) once the deletion is complete.</param>
    /// <returns>The number of rows to be deleted.</returns>
    Task<int> GetNumberOfRowsToTruncateAsync(ApplicationDbContext context, TimeSpan? maxHistoryAge, double maxHistorySize);

    /// <summary>
    /// Truncates the certificate history by deleting a specified number of rows from table starting with the oldest.
    /// </summary>
    /// <param name="context">The database contex.</param>
    /// <param name="numberOfRows">The number of rows to delete.</param>
    /// <returns>The Task.</returns>
    Task TruncateHistoryAsync(ApplicationDbContext context, int numberOfRows);

    /// <summary>
    /// Gets list of created certificate which are not associated to any devices.
    /// </summary>
    /// <param name="context">The DB context.</param>
    /// <returns>Task for a list of certificate Ids.</returns>
    Task<int[]> GetCertificateDeletionListAsync(ApplicationDbContext context);

    /// <summary>
    /// Gets the Not Deployed device cert ids for a device within the given category.
    /// </summary>
    /// <param name="context">The Database context.</param>
    /// <param name="certificateId">The Certificate Id which is expected in the result subset.</param>
    /// <param name="deviceId">The Device Id.</param>
    /// <param name="category">The cert category.</param>
    /// <returns>Not deployed certificates.</returns>
    Task<int[]> GetNotDeployedCertificateIdsForDeviceInCategoryAsync(ApplicationDbContext context, int certificateId, int deviceId, CertificateCategory category);
}
