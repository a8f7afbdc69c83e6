/*
 * Stores and queries device certificate records with Entity Framework Core on a caller-supplied
 * ApplicationDbContext. It adds and updates certificate metadata, links certificates to devices,
 * tracks deployment and renewal state, schedules and performs deletion, and trims certificate
 * history. Most lookups go through GetAvailableCertificates or GetAvailableCertificatesFromDbView,
 * which narrow rows to the devices the user-role helper allows, and the association methods also
 * ask that helper whether the device id is allowed. Methods with a saveChanges flag can leave
 * their edits tracked in the context, so a caller can batch several calls into one
 * SaveChangesAsync. Renewal and deploy dates computed by CalculateAutoRenewalDates are later read
 * back by the renew and deploy id queries.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using NJsonSchema.Infrastructure;
using Serilog;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.DbTableStats;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;

namespace Dratavo.Connect.ManagementServer.Services.Database;

using Certificate = Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities.Certificate;

/// <summary>
/// The role-filtering helper decides which devices and certificates the current user may touch. The
/// table-stats factory is used only to measure the size of the certificate history table.
/// </summary>
public class DeviceCertificateDatabaseService(
    IUserRolesFilteringHelper userRolesFilteringHelper,
    IDatabaseTableStatsFactory databaseTableStatsFactory)
    : IDeviceCertificateDatabaseService
{
    /// <summary>
    /// Serilog logger tagged with this class as its source context and shared by all instances.
    /// </summary>
    private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Builds a query of the certificates the user may see; it is not executed here. When the
    /// helper reports scope rules, a certificate passes if it has no device association at all or
    /// is linked to at least one allowed device. Otherwise every certificate passes. Example: a
    /// certificate linked to devices 3 and 8, where only 8 is allowed, is visible; one linked only
    /// to 3 is not.
    /// </summary>
    private IQueryable<Certificate> GetAvailableCertificates(ApplicationDbContext dbContext)
    {
        var devices = userRolesFilteringHelper.GetAllowedDevicesAsQuery(dbContext, out var hasGlobalScopeRules);
        if (hasGlobalScopeRules)
        {
            return dbContext.Certificates.Include(x => x.DeviceToCertificates).Where(c => !c.DeviceToCertificates.Any() || c.DeviceToCertificates.Any(cd => devices.Contains(cd.Device)));
        }

        return dbContext.Certificates.AsQueryable();
    }

    /// <summary>
    /// Applies the same filtering as GetAvailableCertificates, but over the certificate-and-history
    /// view, where each row carries a single nullable DeviceId. Rows with no device stay visible;
    /// other rows need their DeviceId among the allowed device ids.
    /// </summary>
    private IQueryable<CertificateHistoryDbView> GetAvailableCertificatesFromDbView(ApplicationDbContext dbContext)
    {
        var devices = userRolesFilteringHelper.GetAllowedDevicesAsQuery(dbContext, out var hasGlobalScopeRules);
        if (hasGlobalScopeRules)
        {
            return dbContext.CertificateAndHistoryViews.Where(c => c.DeviceId == null || devices.Select(d => d.Id).Contains(c.DeviceId.Value));
        }

        return dbContext.CertificateAndHistoryViews.AsQueryable();
    }

    /// <summary>
    /// Returns the ids of certificates whose scheduled deletion moment lies before the current
    /// local time. The schedule rows are only read here, not removed.
    /// </summary>
    public async Task<int[]> GetCertificateDeletionListAsync(ApplicationDbContext dbContext)
    {
        return await dbContext.ScheduledDeleteItems
            .Where(x => x.DeletionDate < DateTimeOffset.Now)
            .Select(x => x.CertificateId)
            .ToArrayAsync();
    }

    /// <summary>
    /// Records a pending deletion for a certificate the user can see and saves at once. It returns
    /// false without writing when the certificate is not visible. Example: expiryPeriodDays 7 gives
    /// a moment seven days from now, which ToFinalMomentOfDayLocal adjusts before it is stored.
    /// </summary>
    private async Task<bool> AddToDeletionScheduleAsync(ApplicationDbContext dbContext, int certificateId, int expiryPeriodDays)
    {
        var removalDate = DateTimeOffset.Now.AddDays(expiryPeriodDays);

        //Check if certificate exists
        var foundCertificate = await GetAvailableCertificates(dbContext).FirstOrDefaultAsync(x => x.Id == certificateId).ConfigureAwait(false);
        if (foundCertificate == null)
        {
            Log.Error("Can't find a certificate with Id {CertificateId}", certificateId);
            return false;
        }

        // Add to schedule
        var deletionEntity = new ScheduledDeleteItem
        {
            CertificateId = certificateId,
            DeletionDate = removalDate.ToFinalMomentOfDayLocal()!.Value
        };
        dbContext.ScheduledDeleteItems.Add(deletionEntity);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);

        Log.Information("AddToDeletionSchedule was successful for certificate {CertificateId} after days {ExpiryPeriodDays}", certificateId, expiryPeriodDays);

        return true;
    }

    /// <summary>
    /// Inserts a new certificate, optionally schedules its deletion, then links it to the device.
    /// The duplicate-thumbprint check looks at all certificates, not only the role-filtered set.
    /// The first SaveChangesAsync is needed so the database assigns certificate.Id before the
    /// schedule and association rows refer to it. If a later step fails the method returns false,
    /// but the certificate row is already stored.
    /// </summary>
    public async Task<bool> AddCertificateMetadataAsync(ApplicationDbContext dbContext, IDevice device, Certificate certificate)
    {
        // Check for duplicate thumbprint
        var foundCertificate = await dbContext.Certificates.FirstOrDefaultAsync(x => x.Thumbprint == certificate.Thumbprint).ConfigureAwait(false);
        if (foundCertificate != null)
        {
            Log.Error("Certificate with the same thumbprint already exists in database. Duplicate certificate Id {DuplicateCertId}", foundCertificate.Id);
            return false;
        }

        // Add new certificate
        dbContext.Certificates.Add(certificate);
        await dbContext.SaveChangesAsync().ConfigureAwait(false);

        // Add to deletion schedule if necessary
        if (certificate.CertificateTemplate.CertificateFileExpirationMode == CertificateFileExpirationMode.Scheduled && certificate.CertificateTemplate.ExpiryPeriodDays != null)
        {
            var success = await AddToDeletionScheduleAsync(dbContext, certificate.Id, certificate.CertificateTemplate.ExpiryPeriodDays.Value);
            if (!success)
            {
                Log.Error("Certificate {CertificateId} could not be added to deletion table", certificate.Id);
                return false;
            }
        }

        // Associate certificate with device
        return await AssociateWithDeviceAsync(dbContext, device.Id, certificate.Id, device, certificate).ConfigureAwait(false);
    }

    /// <summary>
    /// Overwrites the stored metadata of a visible certificate with the values of the given one and
    /// returns true. Id, IsRenewed, RenewOfCertificateId and the associations are not copied. With
    /// saveChanges false, the edits stay tracked in the context for the caller to save.
    /// </summary>
    public async Task<bool> UpdateCertificateMetadataAsync(ApplicationDbContext dbContext, int id, Certificate certificate, bool saveChanges = true)
    {
        var foundCertificate = await GetAvailableCertificates(dbContext).FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
        if (foundCertificate == null)
        {
            // Check if a certificate with given id exists
            foundCertificate = await dbContext.Certificates.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);

            if (foundCertificate != null)
            {
                Log.Error("Can't update certificate metadata because could not get access to certificate '{CertificateId}'", certificate.Id);
            }
            else
            {
                Log.Error("Can't update certificate metadata because certificate '{CertificateId}' does not exist in database", certificate.Id);
            }

            return false;
        }

        // Update values
        foundCertificate.CertificateLocation = certificate.CertificateLocation;
        foundCertificate.KeyLocation = certificate.KeyLocation;
        foundCertificate.Format = certificate.Format;
        foundCertificate.TemplateId = certificate.TemplateId;
        foundCertificate.Thumbprint = certificate.Thumbprint;
        foundCertificate.IssuedBy = certificate.IssuedBy;
        foundCertificate.CommonName = certificate.CommonName;
        foundCertificate.GeneratedDateTime = certificate.GeneratedDateTime;
        foundCertificate.ExpirationDateTime = certificate.ExpirationDateTime;
        foundCertificate.Category = certificate.Category;
        foundCertificate.RevocationStatus = certificate.RevocationStatus;
        foundCertificate.SubjectAlternativeNames = certificate.SubjectAlternativeNames;
        foundCertificate.SerialNumber = certificate.SerialNumber;
        foundCertificate.DeployDate = certificate.DeployDate;
        foundCertificate.RenewDate = certificate.RenewDate;
        foundCertificate.ErrorMessage = certificate.ErrorMessage;

        // If renewing with credentials, the existing entry must switch back to Pending state to get deployed
        var deviceCert = await dbContext.DeviceToCertificates.FirstOrDefaultAsync(x => x.CertificateId == id).ConfigureAwait(false);
        if (deviceCert != null && (deviceCert.DeploymentStatus != DeploymentStatus.Deployed))
        {
            deviceCert.AssociationDateTime = DateTimeOffset.UtcNow;
            deviceCert.DeploymentStatus = DeploymentStatus.NotDeployed;
            deviceCert.DeploymentDateTime = null;
        }

        if (saveChanges)
        {
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            Log.Information("UpdateCertificateMetaData was successful {CertificateId}", certificate.Id);
        }

        return true;
    }

    /// <summary>
    /// Associate certificate with a device by certificate id.
    /// If the associated device already exists, it stays connected to the current device and the new certificate is associated with the current device.
    /// </summary>
    public async Task<bool> AssociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId, IDevice? device = null, Certificate? cert = null, bool saveChanges = true)
    {
        // Get Certificate
        cert ??= await GetAvailableCertificates(dbContext).FirstOrDefaultAsync(x => x.Id == certificateId).ConfigureAwait(false);
        // A passed cert is used as is and is not checked against role filtering. Only when cert is
        // null is it looked up among the visible certificates.
        if (cert == null)
        {
            Log.Error("Can't find a certificate with Id {CertificateId}", certificateId);
            return false;
        }

        // Check for device
        device ??= await dbContext.Devices.FirstOrDefaultAsync(x => x.Id == deviceId).ConfigureAwait(false);
        // The device lookup is also skipped when a device object is passed. The permission check
        // below still uses the deviceId argument, not device.Id.
        if (device == null)
        {
            Log.Error("Can't find a device with Id {DeviceId}", deviceId);
            return false;
        }

        // Check device permission
        if (!userRolesFilteringHelper.CheckDeviceIdIsAllowed(dbContext, deviceId))
        {
            Log.Error("Can't get access to the device with Id {DeviceId}", deviceId);
            return false;
        }

        // Associate to device
        var deviceCertificate = new DeviceToCertificate
        {
            CertificateId = certificateId,
            DeviceId = deviceId,
            AssociationDateTime = DateTimeOffset.UtcNow,
            DeploymentStatus = DeploymentStatus.NotDeployed,
            DeploymentDateTime = null
        };
        
        // No check is made for an existing link between the same device and certificate; each call
        // adds a new NotDeployed row.
        dbContext.DeviceToCertificates.Add(deviceCertificate);

        // The database fills in deviceCertificate.Id only on save. With saveChanges false the row
        // stays pending in the context and nothing is logged.
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync().ConfigureAwait(false);
            Log.Information("AssociateDevice was successful {DeviceCertificateId}", deviceCertificate.Id);
        }

        return true;
    }

    /// <summary>
    /// Removes every association row between the given device and certificate, after confirming
    /// that the certificate is visible, the device exists and the device is allowed. The
    /// certificate row itself remains, and the method returns true even when no row matched.
    /// </summary>
    public async Task<bool> UnassociateWithDeviceAsync(ApplicationDbContext dbContext, int deviceId, int certificateId)
    {
        // Check for certificate
        var certificate = await GetAvailableCertificates(dbContext).FirstOrDefaultAsync(x => x.Id == certificateId).ConfigureAwait(false);
        if (certificate == null)
        {
            Log.Error("Can't find a certificate with Id {CertificateId}", certificateId);
            return false;
        }

        // Check for device
        var device = await dbContext.Devices.FirstOrDefaultAsync(x => x.Id == deviceId).ConfigureAwait(false);
        if (device == null)
        {
            Log.Error("Can't find a device with Id {DeviceId}", deviceId);
            return false;
        }

        // Check device permission
        if (!userRolesFilteringHelper.CheckDeviceIdIsAllowed(dbContext, deviceId))
        {
            Log.Error("Can't get access to the device with Id {DeviceId}", deviceId);
            return false;
        }

        // Unassociate Device
        dbContext.DeleteWhere<DeviceToCertificate>(d => d.CertificateId == certificateId
                                                        && d.DeviceId == deviceId);
        await dbContext.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Sets the deployment status on this device's association rows for the listed certificates and
    /// stamps their deployment time with UTC now, whatever the status. Include loads each row's
    /// Certificate so its fields can change in the same save. Ids with no association for the
    /// device are skipped silently.
    /// </summary>
    public async Task UpdateDeploymentStatusAsync(ApplicationDbContext dbContext, int deviceId, IEnumerable<int> certificateIdList, DeploymentStatus deploymentStatus, string deploymentErrorMessage)
    {
        var certificatesToDeployList = await dbContext.DeviceToCertificates
            .Include(x => x.Certificate)
            .Where(d => d.DeviceId == deviceId
                        && certificateIdList.Contains(d.CertificateId))
            .ToListAsync();

        foreach (var certificate in certificatesToDeployList)
        {
            // Change values in CertificateHistory
            if (deploymentStatus == DeploymentStatus.Deployed)
            {
                // A successful deployment clears the pending auto-deploy date, so
                // GetDeviceCertificateIdsForDeployAsync no longer picks the certificate. It also
                // clears any earlier error.
                certificate.Certificate.DeployDate = null;
                certificate.Certificate.ErrorMessage = null;
            }
            else if (deploymentStatus == DeploymentStatus.DeploymentFailed && !string.IsNullOrEmpty(deploymentErrorMessage))
            {
                // A failure overwrites the error only when a message is given. Other statuses
                // leave the certificate fields as they are.
                certificate.Certificate.ErrorMessage = deploymentErrorMessage;
            }
            certificate.DeploymentDateTime = DateTimeOffset.UtcNow;

            // Change values in DeviceToCertificate
            certificate.DeploymentStatus = deploymentStatus;
            Log.Information("Deployment status was updated for certificate:{CertificateId} to device:{DeviceId}", certificate.CertificateId, certificate.DeviceId);
        }

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Lists the certificates to send to a device, or returns an empty list when the device is not
    /// allowed. With a thumbprint, it returns the device's certificates with that thumbprint that
    /// are not yet Deployed. Without one, it returns at most one certificate per category: the
    /// newest by GeneratedDateTime among the device's certificates that still have a file location
    /// and are not marked renewed. Example: two category A certificates generated on day 1 and day
    /// 5 yield only the day 5 one.
    /// </summary>
    public List<Certificate>? FetchDeviceCertificatesForDeployment(ApplicationDbContext dbContext, int deviceId, string? thumbprint = null)
    {
        if (!userRolesFilteringHelper.CheckDeviceIdIsAllowed(dbContext, deviceId))
        {
            Log.Error("Can't get access to the device with Id {DeviceId}", deviceId);
            return new List<Certificate>(0);
        }

        var certificateList = new List<Certificate>();

        IQueryable<DeviceToCertificate> certificateIdListQuery = dbContext.DeviceToCertificates.AsQueryable();

        if (!string.IsNullOrEmpty(thumbprint))
        {
            certificateIdListQuery = certificateIdListQuery
                    .Where(x => x.DeviceId == deviceId && x.Certificate.Thumbprint == thumbprint && x.DeploymentStatus != DeploymentStatus.Deployed);
        }
        else
        {
            certificateIdListQuery = certificateIdListQuery
                .Include(x => x.Certificate)
                .Where(x => x.DeviceId == deviceId
                            && x.Certificate.CertificateLocation != null
                            && !x.Certificate.IsRenewed) // Don't include already renewed certificates

                // get only latest for each category
                .GroupBy(x => x.Certificate.Category, (_, grp) => grp.OrderByDescending(x => x.Certificate.GeneratedDateTime).First());
        }

        // Each association row triggers its own query for the full certificate. The result follows
        // the order of the association query, with one round trip per row.
        foreach (var certificateIdAssociated in certificateIdListQuery.ToList().Where(x => x != null))
        {
            certificateList.Add(dbContext.Certificates.FirstOrDefault(x => x.Id == certificateIdAssociated.CertificateId)!);
        }
        return certificateList;
    }

    /// <summary>
    /// Returns one page of certificate-and-history view rows that the user may see, optionally for
    /// a single device. isDeleted true keeps rows with an empty CertificateLocation, false keeps
    /// rows that have one, and null keeps both. GetChildPostFixForSorting maps the client's sort
    /// name before Paginate runs.
    /// </summary>
    public PaginatedItems<CertificateHistoryDbView> GetAllCertificateRecords(ApplicationDbContext dbContext, int? deviceId, string sortProperty, bool sortAsc, int skip, int take, bool? isDeleted = null)
    {
        var (secondarySortProperty, primarySortProperty, customSorting) = GetChildPostFixForSorting(sortProperty);

        var availableCertificates = GetAvailableCertificatesFromDbView(dbContext);
        if (deviceId != null)
        {
            // Get Certificates by device
            availableCertificates = availableCertificates.Where(x => x.DeviceId == deviceId);
        }

        // in case no value given, get all certificate history
        if (isDeleted != null)
        {
            availableCertificates = isDeleted.Value
                ? availableCertificates.Where(x => string.IsNullOrEmpty(x.CertificateLocation))
                : availableCertificates.Where(x => !string.IsNullOrEmpty(x.CertificateLocation));
        }

        return availableCertificates.Paginate(skip, take, sortProperty: primarySortProperty, sortAsc: sortAsc, isChildRequired: customSorting, childPostFix: secondarySortProperty);
    }

    /// <summary>
    /// Returns the ids of devices linked to visible certificates of the given template, narrowed
    /// further to allowed devices when scope rules apply. A device linked to several such
    /// certificates appears once per link, because no Distinct is applied. The query runs
    /// synchronously.
    /// </summary>
    public IEnumerable<int> GetAssociateDeviceFromTemplateId(ApplicationDbContext dbContext, int certTemplateId)
    {
        // Query for certificate IDs using the new viewing logic
        var certIds = GetAvailableCertificates(dbContext)
            .Where(c => c.TemplateId == certTemplateId)
            .Select(c => c.Id);

        var devicesQuery = dbContext.DeviceToCertificates
            .Where(d => certIds.Contains(d.CertificateId))
            .Select(cd => cd.Device);

        // Apply additional device-level filtering based on user roles
        var allowedDevices = userRolesFilteringHelper.GetAllowedDevicesAsQuery(dbContext, out var hasGlobalScopeRules);
        if (hasGlobalScopeRules)
        {
            devicesQuery = devicesQuery.Where(d => allowedDevices.Contains(d));
        }

        // Finalize the query and execute
        var allowedDeviceIds = devicesQuery
            .Select(d => d.Id) 
            .ToList();

        return allowedDeviceIds;
    }

    /// <summary>
    /// Maps client sort names to the form Paginate expects. Example: "subjectName" gives primary
    /// "commonName", no secondary property and customSorting false. "deviceName" gives primary
    /// "device", secondary "Name" and customSorting true, so the sort goes through the device's
    /// Name. Other names, including null, pass through unchanged.
    /// </summary>
    private (string secondarySortProperty, string primarySortProperty, bool customSorting) GetChildPostFixForSorting(string sortProperty)
    {
        var customSorting = false;
        string? secondarySortProperty = null;

        // handle sorting related to SubjectName
        if (sortProperty != null && sortProperty.Equals("subjectName"))
        {
            sortProperty = "commonName";
        }

        // handle sorting related to Template Name
        if (sortProperty != null && sortProperty.Equals("templateName"))
        {
            sortProperty = "templateName";
        }

        // handle sorting related to Device
        if (sortProperty != null && sortProperty.Equals("deviceName"))
        {
            sortProperty = "device";
            customSorting = true;
            secondarySortProperty = "Name";
        }

        return (secondarySortProperty, sortProperty, customSorting);
    }

    /// <summary>
    /// Loads certificates by id with their template and association rows, without role filtering.
    /// Ids that are not found are simply absent from the result.
    /// </summary>
    public async Task<List<Certificate>> GetDeviceCertificatesByIdAsync(ApplicationDbContext context, IEnumerable<int> certificateIds)
    {
        return await context.Certificates
            .Include(c => c.CertificateTemplate)
            .Include(x => x.DeviceToCertificates)
            .Where(x => certificateIds.Contains(x.Id))
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Applies renewal outcomes to the matching certificates, which are loaded in one query into a
    /// dictionary by id; outcomes for unknown ids are skipped. A failed renewal only records its
    /// error description. A successful one marks the certificate renewed, which removes it from the
    /// renew, deploy and deployment-fetch queries, and clears its dates and error.
    /// </summary>
    public async Task SetCertificatesAreRenewedAsync(
        ApplicationDbContext dbContext,
        IEnumerable<CertificateRenewedInfo> renewalResults)
    {
        var ids = renewalResults.Select(y => y.CertificateId);
        var q = dbContext.Certificates.Where(x => ids.Contains(x.Id));
        var certById = await q.ToDictionaryAsync(k => k.Id, v => v);
        foreach (var renewal in renewalResults)
        {
            if (certById.TryGetValue(renewal.CertificateId, out var cert))
            {
                if (renewal.Failed)
                {
                    cert.ErrorMessage = renewal.ErrorDescription;
                }
                else
                {
                    cert.IsRenewed = true;
                    cert.RenewDate = null; // Remove renewal date to prevent duplicate renew attempts for this cert
                    cert.DeployDate = null;
                    cert.ErrorMessage = null;
                }
            }
        }

        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Loads all visible certificates of one template as full entities.
    /// </summary>
    public async Task<List<Certificate>> GetDeviceCertificateByTemplateId(ApplicationDbContext dbContext, int certTemplateId)
    {
        // Query using the AvailableCertificates helper method
        return await GetAvailableCertificates(dbContext)
            .Where(c => c.TemplateId == certTemplateId)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the distinct devices linked to any of the given certificates, without role
    /// filtering; the cast to IDevice happens in ToListAsync.
    /// </summary>
    public async Task<List<IDevice>> GetDevicesByCertificateIds(ApplicationDbContext dbContext, IEnumerable<int> certIds)
    {
        return await dbContext.DeviceToCertificates
            .Where(x => certIds.Contains(x.CertificateId))
            .Select(x => x.Device)
            .Distinct()
            .ToListAsync<IDevice>()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the ids of certificates linked to the given devices from the view, in batches of at
    /// most MSParameterInfo.MaxDevicesPerDbQuery device ids so each IN list stays bounded. The
    /// HashSet drops repeated ids within a batch. A certificate can appear more than once in the
    /// result, and no role filtering is applied.
    /// </summary>
    public async Task<IList<int>> GetCertificateIdsByDeviceIdsAsync(ApplicationDbContext context, IList<int> deviceIds)
    {
        var certIds = new List<int>();
        foreach (var ids in deviceIds.Chunk(MSParameterInfo.MaxDevicesPerDbQuery).Select(x => x.ToHashSet()))
        {
            var deviceCertIds = await context.CertificateAndHistoryViews
                .Where(x => x.DeviceId.HasValue && ids.Contains(x.DeviceId.Value))
                .Select(x => x.CertificateId)
                .ToListAsync();
            certIds.AddRange(deviceCertIds);
        }
        return certIds;
    }

    /// <summary>
    /// Returns the other certificates of the same category whose every association is to this
    /// device and still NotDeployed. The Any() term is needed because All is true for a certificate
    /// with no associations, which would otherwise match. Example: a certificate linked NotDeployed
    /// to this device and also to another device is excluded.
    /// </summary>
    public async Task<int[]> GetNotDeployedCertificateIdsForDeviceInCategoryAsync(ApplicationDbContext context, int certificateId, int deviceId, CertificateCategory category)
    {
        return await context.Certificates
            .Where(x => x.Category == category
                        && x.Id != certificateId
                        && x.DeviceToCertificates.Any()
                        && x.DeviceToCertificates.All(dc => dc.DeviceId == deviceId && dc.DeploymentStatus == DeploymentStatus.NotDeployed))
            .Select(x => x.Id)
            .ToArrayAsync();
    }

    /// <summary>
    /// Gets a dictionary of certificates with their corresponding list of device ids
    /// </summary>
    public async Task<Dictionary<int, List<int>>> GetDeviceIdsByCertificateIds(ApplicationDbContext dbContext, IEnumerable<int> certIds)
    {
        // Streams every association row and groups device ids by certificate id. Certificates
        // without associations get no key, and a device id repeats if the same pair is stored
        // twice.
        var result = new Dictionary<int, List<int>>();
        await dbContext.DeviceToCertificates
            // no Where clause to avoid DB filters
            .Select(dc => new { dc.CertificateId, dc.DeviceId })
            .ForEachAsync(dc =>
            {
                if (!result.TryGetValue(dc.CertificateId, out var deviceIds))
                {
                    deviceIds = new List<int>();
                    result.Add(dc.CertificateId, deviceIds);
                }
                deviceIds.Add(dc.DeviceId);
            }).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Returns the association rows for the given certificates with both the certificate and the
    /// device loaded, without role filtering.
    /// </summary>
    public async Task<List<DeviceToCertificate>> GetDeviceAssociationsByCertificateIdsAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds)
    {
        return await dbContext.DeviceToCertificates
            .Include(x => x.Certificate)
            .Include(x => x.Device)
            .Where(x => certIds.Contains(x.CertificateId))
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the ids of visible, not yet renewed certificates of a template whose RenewDate is
    /// set and at or before after. SetCertificatesAreRenewedAsync clears RenewDate, so a
    /// certificate is not returned twice.
    /// </summary>
    public async Task<List<int>> GetDeviceCertificateIdsForRenewAsync(ApplicationDbContext dbContext, int templateId, DateTimeOffset after)
    {
        // Query using the AvailableCertificates helper method
        return await GetAvailableCertificates(dbContext)
            .Where(c => c.TemplateId == templateId && !c.IsRenewed && c.RenewDate != null && c.RenewDate <= after)
            .Select(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Works like the renew query but on DeployDate, limited to dates at most daysToRetry days
    /// before after, counted by DateDiffDay as day boundaries crossed. Example: with daysToRetry 3,
    /// a DeployDate two days before after is returned and one five days before is not.
    /// </summary>
    public async Task<List<int>> GetDeviceCertificateIdsForDeployAsync(ApplicationDbContext dbContext, int templateId, DateTimeOffset after, int daysToRetry)
    {
        // Query using the AvailableCertificates helper method
        return await GetAvailableCertificates(dbContext)
            .Where(c => c.TemplateId == templateId && !c.IsRenewed && c.DeployDate != null && c.DeployDate <= after && EF.Functions.DateDiffDay(c.DeployDate, after) <= daysToRetry)
            .Select(c => c.Id)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Clears DeployDate on the visible certificates among the ids and saves.
    /// </summary>
    public async Task ClearCertificatesAutoDeployDateAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds)
    {
        var certs = await GetAvailableCertificates(dbContext)
            .Where(x => certIds.Contains(x.Id))
            .ToListAsync()
            .ConfigureAwait(false);
        foreach (var cert in certs)
        {
            cert.DeployDate = null;
        }

        await dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Writes one error message to every visible certificate among the ids. With saveChanges false,
    /// the caller must save.
    /// </summary>
    public async Task SetCertificateErrorMessageAsync(ApplicationDbContext dbContext, IEnumerable<int> certIds, string message, bool saveChanges = true)
    {
        var certs = await GetAvailableCertificates(dbContext)
            .Where(x => certIds.Contains(x.Id))
            .ToListAsync();
        foreach (var cert in certs)
        {
            cert.ErrorMessage = message;
        }

        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }
    }


    /// <summary>
    /// Recomputes renewal and deploy dates for every not yet renewed certificate of a template,
    /// without role filtering. The predecessor is looked up by RenewOfCertificateId only within the
    /// loaded template set. When it is absent, originalCertExpiry is null and no deploy date is
    /// set. The passed template object is used rather than one loaded by templateId.
    /// </summary>
    public async Task UpdateCertificatesRenewalDatesAsync(ApplicationDbContext context, int templateId, CertificateTemplate template)
    {
        var certs = await context.Certificates
            .Where(x => x.TemplateId == templateId)
            .ToListAsync()
            .ConfigureAwait(false);

        foreach (var cert in certs.Where(x => !x.IsRenewed))
        {
            var lastRenewal = certs.FirstOrDefault(x => x.Id == cert.RenewOfCertificateId);
            CalculateAutoRenewalDates(template, cert.ExpirationDateTime, lastRenewal?.ExpirationDateTime, out var renewDate, out var deployDate);
            cert.RenewDate = renewDate;
            cert.DeployDate = deployDate;
        }

        await context.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Both outputs are null when the template has no auto-renewal action or no
    /// AutoRenewalDeployAfter. Otherwise the renew date is UTC midnight of the new certificate's
    /// expiry day, moved back by DaysBeforeAutomaticRenewal plus
    /// MSParameterInfo.CertificateAutoRenewalGenerationDayOffset days. Example: an expiry on day D
    /// at 14:00 UTC, with 30 days before renewal and an offset of k days, gives midnight of day D
    /// minus 30+k.
    /// </summary>
    public void CalculateAutoRenewalDates(CertificateTemplate template, DateTimeOffset generatedCertExpiry, DateTimeOffset? originalCertExpiry, out DateTimeOffset? autoRenewDate, out DateTimeOffset? autoDeployDate)
    {
        autoRenewDate = null;
        autoDeployDate = null;
        if (template.AutoRenewalAction == CertificateAutoRenewalAction.None
            || template.AutoRenewalDeployAfter == null)
        {
            return;
        }

        // schedule renewal date
        autoRenewDate = generatedCertExpiry.UtcDateTime.Date
                        - TimeSpan.FromDays(template.DaysBeforeAutomaticRenewal)
                        - TimeSpan.FromDays(MSParameterInfo.CertificateAutoRenewalGenerationDayOffset);

        // schedule deployment date
        // only the second renewal has a deployment date because the first still has valid certificates in the device
        if (originalCertExpiry != null && template.AutoRenewalAction == CertificateAutoRenewalAction.AutoRenew)
        {
            // Example: an original expiry on day E, with 30 days before renewal and
            // AutoRenewalDeployAfter at 03:00, gives day E minus 30 at 03:00 UTC. Only the time of
            // day of AutoRenewalDeployAfter is used, and the result has a zero offset because
            // UtcDateTime keeps UTC kind.
            autoDeployDate = originalCertExpiry.Value.UtcDateTime.Date - TimeSpan.FromDays(template.DaysBeforeAutomaticRenewal) + template.AutoRenewalDeployAfter.Value.TimeOfDay;
        }
        Log.Debug("Cert expiry: {GeneratedCertExpiry}, original cert expiry: {OriginalCertExpiry} -> Computed cert renew date: {DateTimeOffset}, deploy date: {AutoDeployDate}", generatedCertExpiry, originalCertExpiry, autoRenewDate, autoDeployDate);
    }
    
    /// <summary>
    /// Soft-deletes the visible certificates among the ids. It removes the certificate rows and
    /// adds the history entries that CertificateHistory.Create builds for each one, with the
    /// template name, in a single SaveChangesAsync; the template Include supplies that name. It
    /// returns the removed entities, or an empty list without logging or saving when none match.
    /// </summary>
    public async Task<List<Certificate>> DeleteCertificateByIdsAsync(ApplicationDbContext dbContext, int[] certificateIds)
    {
        var certificates = await GetAvailableCertificates(dbContext)
            .Include(x => x.CertificateTemplate)
            .Where(x => certificateIds.AsEnumerable().Contains(x.Id))
            .ToListAsync();
        if (certificates.Count == 0)
        {
            return new List<Certificate>();
        }

        Log.Information("Deleting from device certificates. Ids = {ToCommaSeparated}", certificateIds.ToCommaSeparated());
        dbContext.Certificates.RemoveRange(certificates);
        var certificateHistoryEnumerable = certificates.SelectMany(
            x => CertificateHistory.Create(x, x.CertificateTemplate?.Name));
        dbContext.CertificateHistories.AddRange(certificateHistoryEnumerable);
        await dbContext.SaveChangesAsync()
            .ConfigureAwait(false);
        return certificates;
    }

    /// <summary>
    /// Permanently removes certificates and their history in batches of at most
    /// MSParameterInfo.MaxDevicesPerDbQuery ids, without role filtering, and returns the distinct
    /// file-store tokens of their files. ExecuteDeleteAsync acts in the database at once, bypassing
    /// the change tracker and SaveChangesAsync.
    /// </summary>
    public async Task<IList<string>> HardDeleteCertificatesAsync(ApplicationDbContext context, IList<int> certIds)
    {
        List<string> filesTokensToDelete = [];
        foreach (var certsBatch in certIds.Chunk(MSParameterInfo.MaxDevicesPerDbQuery).Select(x => x.ToHashSet()))
        {
            var certQuery = context.Certificates.Where(x => certsBatch.Contains(x.Id));

            // get file names for deletion from filestore
            var filesToDelete = await certQuery.SelectMany<Certificate, string>(x => new List<string> { x.CertificateLocation, x.KeyLocation })
                .Where(x => !string.IsNullOrEmpty(x))
                .ToListAsync();
            // The locations are read before the delete below, because the rows are gone
            // afterwards. Null and empty locations are dropped first, so only stored file URLs
            // reach ExtractToken.
            filesTokensToDelete.AddRange(filesToDelete.Select(FileStoreUrlParser.ExtractToken));

            // No transaction is scheduled for deletion, it will be executed immediately. https://docs.microsoft.com/en-us/ef/core/querying/raw-sql
            await certQuery.ExecuteDeleteAsync(); //delete on cascade
            // History rows for the same batch of certificate ids are removed as well.
            await context.CertificateHistories.Where(x => certsBatch.Contains(x.CertificateId)).ExecuteDeleteAsync();
        }
        return filesTokensToDelete.Distinct().ToList();
    }

    /// <summary>
    /// Truncates certificate history if either older than max history age or current size exceeds threshold.
    /// Only returns the maximum of rows to delete between the two conditions to speed up the process.
    /// </summary>
    public async Task<int> GetNumberOfRowsToTruncateAsync(ApplicationDbContext context, TimeSpan? maxHistoryAge, double maxHistorySize)
    {
        var rowsCountBasedOnTime = 0;
        if (maxHistoryAge is not null)
        {
            var cutoffDate = DateTimeOffset.UtcNow.Subtract(maxHistoryAge.Value);
            // A DateDiffMinute result above zero counts rows generated in a minute earlier than
            // the cutoff.
            rowsCountBasedOnTime = await context.CertificateHistories.CountAsync(x => EF.Functions.DateDiffMinute(x.GeneratedDateTime, cutoffDate) > 0);
            Log.Debug("Found {RowsCountBasedOnTime} rows to truncate based on timestamp with cutoff at {DateTimeOffset}", rowsCountBasedOnTime, cutoffDate);
        }

        var rowsCountBasedOnSize = 0;
        // If the size cannot be measured, only the age count is used. With maxHistoryAge null and
        // the size below the limit, the result is 0.
        if (TryGetHistorySize(context, out var currSizeGb))
        {
            if (currSizeGb >= maxHistorySize)
            {
                rowsCountBasedOnSize = await context.CertificateHistories.CountAsync() / 4; // truncate 25%
                Log.Debug("Found {RowsCountBasedOnSize} rows to truncate based on size. Current size {CurrSizeGb}GB, max size {MaxHistorySize} GB", rowsCountBasedOnSize, currSizeGb, maxHistorySize);
            }
        }
        else
        {
            Log.Warning("Failed to get size on disk for device certs");
        }

        // Example: 3,000 rows older than the cutoff and 10,000 rows in total with the size limit
        // reached give max(3,000, 2,500) = 3,000.
        return Math.Max(rowsCountBasedOnTime, rowsCountBasedOnSize);
    }

    /// <summary>
    /// Measures the certificate history table in gigabytes through the table-stats helper. It
    /// returns false and 0 when the stats cannot be collected or the size cannot be read.
    /// </summary>
    public bool TryGetHistorySize(ApplicationDbContext context, out double sizeInGbs)
    {
        var databaseIndexSizesInfo = databaseTableStatsFactory.CreateDatabaseTableStats(typeof(CertificateHistory));
        sizeInGbs = 0;
        return databaseIndexSizesInfo.TryCollectStats(context, out var ds) && databaseIndexSizesInfo.TryGetSize(ds, out sizeInGbs);
    }

    /// <summary>
    /// Deletes numberOfRows history rows through BatchDelete, oldest GeneratedDateTime first, then
    /// saves.
    /// </summary>
    public async Task TruncateHistoryAsync(ApplicationDbContext context, int numberOfRows)
    {
        context.BatchDelete<CertificateHistory, DateTimeOffset>(x => x.GeneratedDateTime, asc: true, numberOfRows);
        await context.SaveChangesAsync();
    }
}
