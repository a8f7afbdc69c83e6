/*
 * Stores and queries firmware file records through an Entity Framework context that the caller
 * passes into every method, so the service holds no context of its own. Each firmware record is
 * linked to device types and to model names through join rows. The add and full-update methods
 * rebuild those links, while the token-based update changes only the removal date and description.
 * Removal is either a hard delete or a flag plus date. Lookups load both link collections, and the
 * paged list combines a removal-date filter, a text search and a sort property checked by
 * reflection.
 */
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Definitions.ParsingUtilities;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.FirmwareFiles;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.DeviceFirmware;
using Dratavo.Connect.SemanticEngine.Conversions.Interpreters;

namespace Dratavo.Connect.ManagementServer.Services.Database;

public class DeviceFirmwareDatabaseService : IDeviceFirmwareDatabaseService
{
	private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

	/// <summary>
	/// Builds a new record whose token comes from the file-store location and whose extension comes
	/// from the file name; a null description is stored as an empty string, and without metadata
	/// Version stays null.
	/// </summary>
	public async Task<FirmwareFile> AddFirmwareFileAsync(ApplicationDbContext context, string fileName, long size, string fileStoreLocation, DateTimeOffset uploadedDate, DateTimeOffset? removalDate, string description, FirmwareMetadata? metadata, ISet<int> deviceTypeIds)
	{
		FirmwareFile fw = new FirmwareFile
		{
			Name = fileName,
			FileStoreLocation = fileStoreLocation,
			Size = size,
			LastModified = uploadedDate,
			RemovalDate = removalDate,
			Version = metadata?.Version,
			Extension = fileName.GetExtensionWithoutDot(),
			Description = (description ?? string.Empty),
			Token = FileStoreUrlParser.ExtractToken(fileStoreLocation)
		};
		// The link collections are assigned after Add; they are still inserted because
		// SaveChangesAsync detects changes to tracked entities before it writes.
		context.FirmwareFiles.Add(fw);
		// Device type links are always created. Model links are created only when metadata
		// carries a model list.
		fw.FirmwareFileToDeviceTypes = (from x in deviceTypeIds
									   select new FirmwareFileToDeviceType
									   {
										   DeviceTypeId = x
									   }).ToList();
		if (metadata != null && metadata.Models != null)
		{
			fw.FirmwareFileToModels = (from x in metadata.Models.Select((string x) => new FirmwareFileToModel
			{
				Model = x
			})
									  select x).Distinct().ToList();
		}
		// The generated Id is filled in on fw once the save completes, so callers can read it from
		// the returned object.
		await context.SaveChangesAsync().ConfigureAwait(continueOnCapturedContext: false);
		return fw;
	}

	/// <summary>
	/// Throws EntityNotFoundException when no row has this id; otherwise it replaces all links and
	/// overwrites Version, RemovalDate and Description, even with null values.
	/// </summary>
	public async Task<FirmwareFile> UpdateFirmwareMetadataAsync(ApplicationDbContext context, int id, FirmwareMetadataUpdateView updateView)
	{
		FirmwareFile firmware = await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).FirstOrDefaultAsync((FirmwareFile x) => x.Id == id);
		if (firmware == null)
		{
			throw new EntityNotFoundException(ErrorCode.NotFoundDeviceFirmware, id);
		}
		// Existing link rows are marked for deletion before the new lists are assigned, so no old
		// device type or model link is kept.
		if (firmware.FirmwareFileToDeviceTypes != null)
		{
			context.FirmwareFileToDeviceTypes.RemoveRange(firmware.FirmwareFileToDeviceTypes);
		}
		if (firmware.FirmwareFileToModels != null)
		{
			context.FirmwareFileToModels.RemoveRange(firmware.FirmwareFileToModels);
		}
		firmware.Version = updateView.Version;
		firmware.RemovalDate = updateView.RemovalDate;
		firmware.Description = updateView.Description;
		firmware.FirmwareFileToDeviceTypes = (from x in updateView.DeviceTypeIds
											 select new FirmwareFileToDeviceType
											 {
												 DeviceTypeId = x
											 }).ToList();
		// When Models is null or empty, the old model rows are still deleted above and none are
		// added, leaving the file with no model links.
		if (updateView.Models != null && updateView.Models.Count > 0)
		{
			firmware.FirmwareFileToModels = (from x in updateView.Models.Select((string x) => new FirmwareFileToModel
			{
				Model = x
			})
											select x).ToList();
		}
		await context.SaveChangesAsync();
		return firmware;
	}

	/// <summary>
	/// Unlike the id-based update, a missing token is logged and returns null instead of throwing,
	/// and the links are left unchanged.
	/// </summary>
	public async Task<FirmwareFile?> UpdateFirmwareMetadataByTokenAsync(ApplicationDbContext context, FileMetadataUpdateRequest updateRequest)
	{
		FirmwareFile firmware = await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).FirstOrDefaultAsync((FirmwareFile x) => x.Token == updateRequest.Token);
		if (firmware == null)
		{
			Log.Debug($"Firmware not found. File store file token = {updateRequest.Token}");
			return null;
		}
		firmware.RemovalDate = updateRequest.RemovalDate;
		firmware.Description = updateRequest.Description;
		await context.SaveChangesAsync();
		return firmware;
	}

	/// <summary>
	/// "Active" here is decided by the IsRemoved flag only; RemovalDate is not checked.
	/// </summary>
	public async Task<IEnumerable<FirmwareFile>> GetActiveFirmwareFilesAsync(ApplicationDbContext context)
	{
		return await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).Where((FirmwareFile x) => !x.IsRemoved)
			.ToListAsync();
	}

	/// <summary>
	/// Hard delete; an empty id list skips the query, and ids with no matching row are ignored.
	/// </summary>
	public async Task DeleteFirmwaresAsync(ApplicationDbContext context, IEnumerable<int> ids)
	{
		if (ids.Any())
		{
			List<FirmwareFile> firmwareFiles = await context.FirmwareFiles.Where((FirmwareFile x) => ids.Contains(x.Id)).ToListAsync();
			context.FirmwareFiles.RemoveRange(firmwareFiles);
			await context.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Soft removal: each found record is flagged and takes the dictionary value as its
	/// RemovalDate, which may be null; keys with no matching row are ignored.
	/// </summary>
	public async Task SetFirmwaresAsRemovedAsync(ApplicationDbContext context, Dictionary<int, DateTimeOffset?> toBeRemoved)
	{
		if (toBeRemoved.Count <= 0)
		{
			return;
		}
		foreach (FirmwareFile firmwareFile in await context.FirmwareFiles.Where((FirmwareFile x) => toBeRemoved.Keys.Contains(x.Id)).ToListAsync())
		{
			firmwareFile.IsRemoved = true;
			firmwareFile.RemovalDate = toBeRemoved[firmwareFile.Id];
		}
		await context.SaveChangesAsync();
	}

	public async Task<FirmwareFile> FindByIdAsync(ApplicationDbContext context, int id)
	{
		FirmwareFile firmwareFile = await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).FirstOrDefaultAsync((FirmwareFile x) => x.Id == id);
		if (firmwareFile == null)
		{
			throw new EntityNotFoundException(ErrorCode.NotFoundDeviceFirmware, id);
		}
		return firmwareFile;
	}

	public async Task<IEnumerable<FirmwareFile>> FindByIdsAsync(ApplicationDbContext context, IEnumerable<int> ids)
	{
		return await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).Where((FirmwareFile x) => ids.Contains(x.Id))
			.ToListAsync();
	}

	/// <summary>
	/// With onlyActive, a file passes when it has no removal date or one in the future. When a
	/// model is given, files with no model links match any model, and names are compared
	/// case-insensitively. Version is sorted as a string, so "10.0" comes before "9.0".
	/// </summary>
	public async Task<IEnumerable<FirmwareFile>> FindByDeviceTypeAsync(ApplicationDbContext context, int deviceTypeId, string? model = null, bool onlyActive = false)
	{
		return await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).ConditionalWhere(onlyActive, (FirmwareFile x) => x.RemovalDate == null || x.RemovalDate > DateTimeOffset.UtcNow)
			.Where((FirmwareFile x) => x.FirmwareFileToDeviceTypes != null && x.FirmwareFileToDeviceTypes.Any((FirmwareFileToDeviceType fw2dt) => fw2dt.DeviceTypeId == deviceTypeId))
			.ConditionalWhere(!string.IsNullOrEmpty(model), (FirmwareFile x) => x.FirmwareFileToDeviceTypes == null || x.FirmwareFileToModels.Count == 0 || x.FirmwareFileToModels.Any((FirmwareFileToModel fw2m) => fw2m.Model.ToLower() == model.ToLower()))
			.OrderBy((FirmwareFile x) => x.Version)
			.ToListAsync();
	}

	public async Task<IEnumerable<FirmwareFile>> FindByFileByTokenAsync(ApplicationDbContext context, IEnumerable<string> tokens)
	{
		return await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).Where((FirmwareFile x) => tokens.Contains(x.Token))
			.ToListAsync();
	}

	public async Task<PaginatedItems<FirmwareFile>> GetFirmwareFilesAsync(ApplicationDbContext context, FirmwareItemsQuery itemsQuery)
	{
		ValidateSortProperty(itemsQuery.SortProperty);
		// OnlyActive keeps null or future dates and OnlyRemoved keeps past dates; a null date
		// counts only as active. Any other filter value keeps every row. The IsRemoved flag is not
		// consulted.
		Expression<Func<FirmwareFile, bool>> removalDateFilter = itemsQuery.ExpiryFilter switch
		{
			FileRemovalFilter.OnlyActive => x => x.RemovalDate == null || x.RemovalDate > DateTimeOffset.UtcNow,
			FileRemovalFilter.OnlyRemoved => x => x.RemovalDate < DateTimeOffset.UtcNow,
			_ => (FirmwareFile _) => true,
		};
		// GetQueryExpression returns null for an empty search, and that null is passed to
		// PaginateAsync.
		return await context.FirmwareFiles.Include((FirmwareFile x) => x.FirmwareFileToDeviceTypes).Include((FirmwareFile x) => x.FirmwareFileToModels).Where(removalDateFilter)
			.PaginateAsync(itemsQuery.Skip, itemsQuery.Take, GetQueryExpression(itemsQuery.Query), itemsQuery.SortProperty, itemsQuery.SortAsc);
	}

	/// <summary>
	/// An empty sort property passes. Otherwise it must match a public FirmwareFile property name,
	/// ignoring case (for example "version" matches Version), or InvalidArgumentException is
	/// thrown.
	/// </summary>
	private static void ValidateSortProperty(string sortProperty)
	{
		if (!string.IsNullOrEmpty(sortProperty) && typeof(FirmwareFile).GetProperties().FirstOrDefault((PropertyInfo x) => x.Name.Equals(sortProperty, StringComparison.InvariantCultureIgnoreCase)) == null)
		{
			throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, sortProperty);
		}
	}

	private static Expression<Func<FirmwareFile, bool>>? GetQueryExpression(string query)
	{
		if (string.IsNullOrEmpty(query))
		{
			return null;
		}
		// The query is cut to 256 characters and then lowercased, so "ABC" becomes "abc".
		string queryValue = query.Truncate(256).ToLower();
		// The search matches on name, version, any model name or any linked device type name. The
		// query and the compared fields are lowercased before the comparison.
		return (FirmwareFile x) => x.Name.ToLower().Contains(queryValue) || x.Version.ToLower().Contains(queryValue) || x.FirmwareFileToModels.Any((FirmwareFileToModel f2m) => f2m.Model.ToLower().Contains(queryValue)) || x.FirmwareFileToDeviceTypes.Any((FirmwareFileToDeviceType f2t) => f2t.DeviceType.Name.ToLower().Contains(queryValue));
	}
}
