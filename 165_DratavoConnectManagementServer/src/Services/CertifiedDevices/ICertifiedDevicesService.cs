/*
 * Declares the catalogue of certified device models and their images. It covers paged and keyed
 * lookups, loading the catalogue from a file, and image upload, rename, delete and thumbnails. The
 * image methods that take an ApplicationDbContext run against the caller's database context, while
 * the plain lookups take only ids and model names.
 */
using Microsoft.AspNetCore.StaticFiles;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Connect.ManagementServer.Services.CertifiedDevices
{
	public interface ICertifiedDevicesService
	{
		/// <summary>
		/// Filters by a query string, sorts by a named property in the direction set by sortAsc,
		/// then skips and takes that many rows. For example, skip 20 and take 10 returns the third
		/// page of ten.
		/// </summary>
		PaginatedItems<CertifiedDeviceView> GetCertifiedDevices(string query, string sortProperty, bool sortAsc, int skip, int take);

		CertifiedDeviceView LookupCertifiedDeviceType(int deviceTypeId, string modelName);
		/// <summary>
		/// Results are grouped by an int key, with several matching views possible under each key.
		/// </summary>
		IDictionary<int, IEnumerable<CertifiedDeviceView>> FindCertifiedDevicesDictionaryByName(string modelName);
		/// <summary>
		/// When shouldThrow is false, which is the default, an unknown type need not raise an
		/// exception. The overload below accepts many type ids at once.
		/// </summary>
		IEnumerable<string> GetSupportedModels(int deviceTypeId, bool shouldThrow = false);
		IEnumerable<string> GetSupportedModels(IEnumerable<int> deviceTypeIds);
		void LoadCertifiedDevices();
		/// <summary>
		/// The return type is qualified with WebEntities because inside the CertifiedDevices
		/// namespace the bare name CertifiedDevices would resolve to the namespace, not the type.
		/// </summary>
		WebEntities.CertifiedDevices LoadCertifiedDevicesFromFile(string file);
		(byte[] imageBuffer, string mimeType) GetDeviceImage(int deviceTypeId, string modelName);
		(byte[] imageContent, string contentType, int collectionSize) GetDeviceCarouselImage(int deviceTypeId, string modelName, int index);
		/// <summary>
		/// Unlike the index-based carousel lookup, this one addresses an image by content id and
		/// reads it through the given database context.
		/// </summary>
		Task<(byte[] imageBuffer, string mimeType)> GetDeviceCarouselImageFromIdAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId);
		/// <summary>
		/// Takes the raw HttpRequest, so the image body is read from the request rather than passed
		/// in as bytes.
		/// </summary>
		Task UploadDeviceImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string imageName, HttpRequest request);
		List<ThumbnailImageView> GetDeviceThumbnailImages(ApplicationDbContext dbContext, int deviceTypeId);
		Task RenameImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId, string name);
		Task DeleteImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId);
		IEnumerable<int> GetCertifiedTypes();
	}
}
