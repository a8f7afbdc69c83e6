using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.ManagementServer.Services.Database;

using Certificate = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.Certificate;

/// <summary>
/// Handles device certificates operations.
/// </summary>
public interface IDeviceCertificateDatabaseService
{
    /// <summary>
    /// Adds certificate to database.
    /// </summary>
    /// <remarks>By default, changes will be committed to database (calls <see cref="ApplicationDbContext.SaveChangesAsync()"/>.</remarks>
    Task<bool> AddCertificateMetadataAsync(ApplicationDbContext dbContext, IDevice device, Certificate certificate);

    /// <summary>
    /// Updates certificate metadata (not data) in database.
    /// </summary>
    /// <remarks>
    /// This method is primarily for updating the `Name` and `Description` after certificate generation.
    /// To update the `IsDeployed` and `ErrorMessage` properties, use <see cref="UpdateDeploymentStatusAsync"/>.
    /// </remarks>
    Task<bool> UpdateCertificateMetadataAsync(ApplicationDbContext dbContext, int id, Certificate certificate, bool saveChanges = true);

    /// <summary>
    /// Associate device with certificate in database.
    /// </summary>
    /// <remarks>By default, changes will be committed to database (calls <see cref="ApplicationDbContext.SaveChangesAsync()"/>.</remarks>
    Task<bool> AssociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId, IDevice? device = null, Certificate? certificate = null, bool saveChanges = true);

    /// <summary>
    /// Unassociate device with certificate in database.
    /// </summary>
    /// <remarks>By default, changes will be committed to database (calls <see cref="ApplicationDbContext.SaveChangesAsync()"/>.</remarks>
    Task<bool> UnassociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId);

    /// <summary>
    /// Update the deployment status and error message for the provided certificates
    /// </summary>
    /// <param name="dbContext">The database</param>
    /// <param name="deviceId">The device associated with the certificates</param>
    /// <param name="certificateIdList">A collection of certificate IDs to update</param>
    /// <param name="deploymentStatus">The deployment status to set</param>
    /// <param name="deployErrorMessage">Error message to set</param>
    Task UpdateDeploymentStatusAsync(
        ApplicationDbContext dbContext,
        int deviceId,
        IEnumerable<int> certificateIdList,
        DeploymentStatus deploymentStatus,
        string deployErrorMessage);

    /// <summary>
    /// Fetches DeviceCertificates for deployment
    /// </summary>
    List<Certificate> FetchDeviceCertificatesForDeployment(ApplicationDbContext dbContext, int deviceId, string? thumbprint = null);

    /// <summary>
    /// Gets all certificates that has been either (soft) deleted/revoked or not, matching provided query criteria.
    /// </summary>
    PaginatedItems<CertificateHistoryDbView> GetAllCertificateRecords(ApplicationDbContext dbContext, int? deviceId,
        string sortProperty, bool sortAsc, int skip, int take, bool? isDeleted = null);

    /// <summary>
    /// Soft delete certificates.
    /// </summary>
    Task<List<Certificate>> DeleteCertificateByIdsAsync(ApplicationDbContext dbContext, int[] certificateIds);

    /// <summary>
    /// Permanently delete soft-deleted certificates
    /// </summary>
    /// <param name="context">Database access</param>
    Task<IList<string>> HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds);

    /// <summary>
    /// Get devices associated with certificates having with the provided certificateTemplateId
    /// </summary>
    IEnumerable<int> GetAssociateDeviceFromTemplateId(ApplicationDbContext dbContext, int certTemplateId);

    /// <summary>
    /// Get certificates by id including the private portion.
    /// </summary>
    Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, IEnumerable<int> certificateIds);

    /// <summary>
    /// Update set of certificates after renewal is successful.
    /// </summary>
    /// <param name="context">The database context</param>
    /// <param name="renewalResults">Collection of details of certificate renewal attempts that were successful</param>
    /// <returns>Nothing</returns>
    Task SetCertificatesAreRenewedAsync(
        ApplicationDbContext context,
        IEnumerable<CertificateRenewedInfo> renewalResults);

    /// <summary>
    /// Get the certificates created from the provided certificate template.
    /// </summary>
    /// <param name="dbContext">Database access</param>
    /// <param name="certTemplateId">The certificate template identifier.</param>
    /// <returns>List of Certificate</returns>
    Task<List<Certificate>> GetDeviceCertificateByTemplateId(ApplicationDbContext dbContext, int certTemplateId);

    /// <summary>
    /// Get the devices associated with the provided certificates.
    /// </summary>
    /// <param name="dbContext">Database access</param>
    /// <param name="certIds">The certificates.</param>
    /// <returns>List of IDevice</returns>
    Task<List<IDevice>> GetDevicesByCertificateIds(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Get the associated certificates for the provided device ids
    /// </summary>
    /// <param name="context">Database access</param>
    /// <param name="deviceIds">List of device ids</param>
    /// <returns>List of device certificate ids</returns>
    Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds);

    /// <summary>
    /// Get device id for provided certificate ids
    /// </summary>
    /// <param name="dbContext">database context</param>
    /// <param name="certIds">device cert id</param>
    Task<Dictionary<int, List<int>>> GetDeviceIdsByCertificateIds(
        ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Get the device associated with certificates
    /// </summary>
    /// <param name="dbContext">database context</param>
    /// <param name="certIds">device cert id</param>
    Task<List<DeviceToCertificate>> GetDeviceAssociationsByCertificateIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds);

    /// <summary>
    /// Retrieves the IDs of device certificates which are eligible for renewal.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="templateId">
    /// The unique identifier of the device certificate template to filter certificates by.
    /// </param>
    /// <param name="after">
    /// The date and time after which certificate auto-renew dates and auto-deploy dates are compared.
    /// </param>
    /// <returns>A list of identifiers for device certificates that meet all criteria for renewal.</returns>
    Task<List<int>> GetDeviceCertificateIdsForRenewAsync(
        ApplicationDbContext dbContext,
        int templateId,
        DateTimeOffset after);

    /// <summary>
    /// Retrieves the IDs of device certificates which are eligible for deployment.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="templateId">
    /// The unique identifier of the device certificate template to filter certificates by.
    /// </param>
    /// <param name="after">
    /// The date and time after which certificate auto-deploy dates are compared.
    /// </param>
    /// <param name="daysToRetry">
    /// The number of days after which to retry the deployment process.
    /// </param>
    /// <returns>A list of identifiers for device certificates that meet all criteria for deployment.</returns>
    Task<List<int>> GetDeviceCertificateIdsForDeployAsync(
        ApplicationDbContext dbContext,
        int templateId,
        DateTimeOffset after,
        int daysToRetry);

    /// <summary>
    /// Clears the AutoDeploy DateTime for the given certificate IDs.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="certIds">The collection of certificate IDs to update.</param>
    Task ClearCertificatesAutoDeployDateAsync(
        ApplicationDbContext dbContext,
        IEnumerable<int> certIds);

    /// <summary>
    /// Set the message for Certificate that failed automatic processing.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="certIds">The collection of certificate IDs to update.</param>
    /// <param name="message">The message to store.</param>
    /// <param name="saveChanges">Whether to commit the changes to the database immediately.</param>
    /// <returns>Task</returns>
    Task SetCertificateErrorMessageAsync(
        ApplicationDbContext dbContext,
        IEnumerable<int> certIds,
        string message,
        bool saveChanges = true);

    /// <summary>
    /// Updates renewal and deployment dates of existing device certificates based on the provided
    /// certificate template. If the template does not have these values specified, calculates
    /// the dates according to the validity period.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="templateId">The TemplateId of device certificates to check against.</param>
    /// <param name="template">The certificate template to update to.</param>
    /// <returns>Task</returns>
    Task UpdateCertificatesRenewalDatesAsync(
        ApplicationDbContext context,
        int templateId,
        CertificateTemplate template);

    /// <summary>
    /// Calculates the dates based on the provided certificate template and the original certificate.
    /// </summary>
    /// <param name="template">The certificate template to use for calculations.</param>
    /// <param name="generatedCertExpiry">The expiry of the certificate to base calculations on.</param>
    /// <param name="originalCertExpiry">The expiry of the original certificate to base calculations on. Could be no value, if a new certificate is generated instead of a renewal.</param>
    /// <param name="autoRenewDate">The auto renew date of the certificate.</param>
    /// <param name="autoDeployDate">The auto deploy date of the certificate.</param>
    void CalculateAutoRenewalDates(
        CertificateTemplate template,
        DateTimeOffset generatedCertExpiry,
        DateTimeOffset? originalCertExpiry,
        out DateTimeOffset? autoRenewDate,
        out DateTimeOffset? autoDeployDate);

    /// <summary>
    /// Get the number of records in the device certificate history table that should be truncated
    /// by the cleanup job. Only records older than the minimum history timeframe configured in server options
    /// will be considered.
    /// </summary>
    /// <param name="context">Access to the database context</param>
    /// <param name="maxHistoryAge">Maximum history age provided by server options, or null to not delete based on the age of records</param>
    /// <param name="maxHistorySize">Maximum history size provided by server options</param>
    /// <returns>The number of records to truncate</returns>
    Task<int> GetNumberOfRowsToTruncateAsync(
        ApplicationDbContext context,
        TimeSpan? maxHistoryAge,
        double maxHistorySize);

    /// <summary>
    /// Truncates old records in the DB history table
    /// </summary>
    /// <param name="context">Access to the database context</param>
    /// <param name="numberOfRows">The number of oldest rows to truncate</param>
    Task TruncateHistoryAsync(
        ApplicationDbContext context,
        int numberOfRows);

    /// <summary>
    /// Gets a list of deleted certificate IDs that can be removed from the DB.
    /// This will remove certificates that are deleted and are not deployed to their device badges.
    /// </summary>
    /// <returns>Array of certificate IDs that can be removed from the DB</returns>
    Task<int[]> GetCertificateDeletionListAsync(ApplicationDbContext context);

    /// <summary>
    /// Gets certificates IDs for a given device and category that are not deployed and are the
    /// latest version of the certificate, i.e. not replaced by a later certificate.
    /// </summary>
    /// <param name="context">The database context</param>
    /// <param name="certificateId">An ID of the current or historical certificate (replaced by deployed one)</param>
    /// <param name="deviceId">The device ID to filter by</param>
    /// <param name="category">The certificate category to filter by</param>
    /// <returns>All certificates in the device's category that are not deployed</returns>
    Task<int[]> GetNotDeployedCertificateIdsForDeviceInCategoryAsync(
        ApplicationDbContext context,
        int certificateId,
        int deviceId,
        CertificateCategory category
    );
}
