using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.EntityFrameworkCore;

using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services.Database.Licensing;

/// <summary>
/// The Business Service Implementation outside of ApiImplemenation
/// </summary>
public class LicenseDatabaseServiceDelegate
{
    /// <summary>
    /// Create license.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="key">License registration key.</param>
    /// <param name="type">License type.</param>
    /// <param name="status">The license status.</param>
    /// <param name="activationId">The license activation ID.</param>
    /// <param name="startDate">The license start date.</param>
    /// <param name="endDate">The license end date.</param>
    /// <param name="updateDate">The licemse update date.</param>
    /// <param name="enabled">Flag indicates if the license is enabled.</param>
    /// <param name="deviceLimit">The device limited by the license.</param>
    /// <param name="nextCheck">The updated activation server request end date.</param>
    /// <param name="licenseId">The ID number for the license.</param>
    /// <param name="sfAssetReferenceId">SFAssetReferenceId required for online license activation.</param>
    /// <returns>The newly added license.</returns>        
    public License CreateLicense(ApplicationDbContext context, string key, LicenseType type, LicenseStatus status, int activationId, DateTimeOffset? startDate, DateTimeOffset? endDate, DateTimeOffset? updateDate, bool enabled, int deviceLimit, DateTimeOffset nextCheck, int licenseId, string sfAssetReferenceId)
    {
        var license = new License
        {
            DeviceLimit = deviceLimit,
            Enabled = enabled,
            EndDate = endDate,
            Key = key,
            LicenseId = licenseId,
            NextCheck = nextCheck,
            ActivationId = activationId,
            StartDate = startDate,
            Status = status,
            Type = type,
            UpdateDate = updateDate,
            SFAssetReferenceId = sfAssetReferenceId
        };

        // Add returns a tracked entry, and after SaveChanges its entity carries any values the
        // database generated, such as Id.
        var result = context.Licenses.Add(license).Entity;
        context.SaveChanges();

        return result;
    }

    /// <summary>
    /// Update license to database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="license">License detail.</param>
    public void UpdateLicense(ApplicationDbContext context, License license)
    {
        // Find returns a tracked instance, so assigning its properties is enough for SaveChanges
        // to detect and write the changes.
        var licenseInDb = context.Licenses.Find(license.Id);
        if (licenseInDb == null)
        {
            throw new EntityNotFoundException(ErrorCode.EntityNotFoundLicense, license.Id);
        }

        // Enabled is not copied from the incoming license, so this method never changes which
        // license is enabled; use EnableLicense or DeleteById for that.
        licenseInDb.LicenseId = license.LicenseId;
        licenseInDb.Key = license.Key;
        licenseInDb.Type = license.Type;
        licenseInDb.Status = license.Status;
        licenseInDb.ActivationId = license.ActivationId;
        licenseInDb.StartDate = license.StartDate;
        licenseInDb.EndDate = license.EndDate;
        licenseInDb.UpdateDate = license.UpdateDate;
        licenseInDb.DeviceLimit = license.DeviceLimit;
        licenseInDb.NextCheck = license.NextCheck;
        licenseInDb.SFAssetReferenceId = license.SFAssetReferenceId;

        context.SaveChanges();
    }

    /// <summary>
    /// Delete license.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="id">Database identifier</param>
    public void DeleteById(ApplicationDbContext context, int id)
    {
        var license = context.Licenses.Find(id);
        if (license == null)
        {
            throw new EntityNotFoundException(ErrorCode.EntityNotFoundLicense, id);
        }

        // Read before Remove so the flag is kept for the fallback step; after Remove the entity is
        // only marked Deleted, so its values stay readable until SaveChanges.
        var licensedEnabled = license.Enabled;

        context.Licenses.Remove(license);

        if (licensedEnabled)
        {
            // The deleted row is still in the database until SaveChanges, so the query would
            // return it again without the Id filter. The first remaining license is enabled, with
            // no ordering applied; if none remains, no license is enabled.
            var licenseNotDeleted = context.Licenses.FirstOrDefault(l => l.Id != id);
            if (licenseNotDeleted != null)
            {
                // The database will always enforce that at least one License is enabled after each license operation.
                // We don't need a licnese service level to validate left license. We only enable the left license.
                licenseNotDeleted.Enabled = true;
            }
        }

        // One SaveChanges writes the removal and the fallback enable together, so a failure leaves
        // neither applied.
        context.SaveChanges();
    }

    /// <summary>
    /// Enable license.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="id">Database identifier</param>
    public void EnableLicense(ApplicationDbContext context, int id)
    {
        var license = context.Licenses.Find(id);
        if (license == null)
        {
            throw new EntityNotFoundException(ErrorCode.EntityNotFoundLicense, id);
        }

        // This is only set on the tracked entity here and is not written until SaveChanges, so the
        // loop below may run first without leaving two enabled rows in the database.
        license.Enabled = true;

        // The database will only allow enabling one License at a time for multiple licenses.
        // We need to disable all other enalbed licenses.
        context.Licenses.Where(l => l.Id != id).ToList().ForEach(license => license.Enabled = false);

        context.SaveChanges();
    }

    /// <summary>
    /// Set EULA from declined to accepted.
    /// </summary>
    /// <param name="context">The database context.</param>
    public void AcceptEndUserLicenseAgreement(ApplicationDbContext context)
    {
        // Only the first row is changed; an empty table raises an error instead of creating a row.
        var productInformation = context.ProductInformation.FirstOrDefault() ?? throw new EntityNotFoundException(ErrorCode.EntityNotFoundGeneric, "productInformation");
        productInformation.EulaAccepted = true;

        context.SaveChanges();
    }

    /// <summary>
    /// Get licenses from database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="sortProperty"> The property which will be sorted by </param>
    /// <param name="sortAsc"> Whether these objects will be sorted in ascending order by property </param>
    /// <param name="skip"> The number of entries to skip </param>
    /// <param name="take"> The max number of entries to return </param>
    /// <returns>License results.</returns>
    public PaginatedItems<License> GetLicenses(ApplicationDbContext context, string sortProperty, bool sortAsc, int skip, int take)
    {
        // A null filter is passed, so every license is a candidate for the requested page.
        return context.Licenses.AsQueryable().Paginate(skip, take, null, sortProperty, sortAsc);
    }

    /// <summary>
    /// Get license by Id.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="id">Database identifier</param>
    /// <returns>License.</returns>
    public License GetLicenseById(ApplicationDbContext context, int id)
    {
        var license = context.Licenses.Find(id);
        if (license == null)
        {
            throw new EntityNotFoundException(ErrorCode.EntityNotFoundLicense, id);
        }

        return license;
    }

    /// <summary>
    /// Get license by registration code.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <param name="registrationCode">Registration code of license</param>
    /// <returns>License.</returns>
    public License? GetLicenseByRegistrationCode(ApplicationDbContext context, string registrationCode)
    {
        // Returns null when no license has this key; if several share it, whichever the database
        // returns first is used.
        return context.Licenses.FirstOrDefault(c => c.Key == registrationCode);
    }

    /// <summary>
    /// Get product information from database.
    /// </summary>
    /// <param name="context">The database context.</param>
    /// <returns>Product Information</returns>
    public ProductInformation GetProductInformation(ApplicationDbContext context)
    {
        var productInformation = context.ProductInformation.ToList();
        // Exactly one product information row is expected; zero rows or more than one both raise
        // the same error rather than choosing a row.
        if (productInformation == null || productInformation.Count != 1)
        {
            throw new InvalidArgumentException(ErrorCode.InvalidProductInfo, "ProductInformation");
        }

        return productInformation.FirstOrDefault();
    }

}
