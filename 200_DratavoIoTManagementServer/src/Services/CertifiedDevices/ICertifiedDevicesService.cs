/*
 * Serves the certified device catalogue: paging, lookups by device type id and model name,
 * supported model lists, loading the catalogue from a file, and managing device images. Images
 * come back as a byte array paired with a string, and the carousel lookup by index also returns an
 * int. Image upload, rename and delete take a database context, while the catalogue lookups do
 * not.
 */
using Microsoft.AspNetCore.Http;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Utilities.Pagination;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.CertifiedDevices
{
    public interface ICertifiedDevicesService
    {
        PaginatedItems<CertifiedDeviceView> GetCertifiedDevices(string query, string sortProperty, bool sortAsc,
            int skip, int take);

        CertifiedDeviceView LookupCertifiedDeviceType(int deviceTypeId, string modelName);
        IDictionary<int, IEnumerable<CertifiedDeviceView>> FindCertifiedDevicesDictionaryByName(string modelName);

        /// <summary>
        /// shouldThrow defaults to false, so by default callers must cope with whatever the lookup
        /// returns for an unknown type.
        /// </summary>
        IEnumerable<string> GetSupportedModels(int deviceTypeId, bool shouldThrow = false);

        IEnumerable<string> GetSupportedModels(IEnumerable<int> deviceTypeIds);

        void LoadCertifiedDevices();
        WebEntities.CertifiedDevices LoadCertifiedDevicesFromFile(string file);

        (byte[], string) GetDeviceImage(int deviceTypeId, string modelName);
        (byte[], string, int) GetDeviceCarouselImage(int deviceTypeId, string modelName, int index);
        Task<(byte[], string)> GetDeviceCarouselImageFromIdAsync(ApplicationDbContext dbContext, int deviceTypeId,
            string contentId);
        Task UploadDeviceImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string imageName, HttpRequest request);
        List<ThumbnailImageView> GetDeviceThumbnailImages(ApplicationDbContext dbContext, int deviceTypeId);
        Task RenameImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId, string name);
        Task DeleteImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId);

        IEnumerable<int> GetCertifiedTypes();
    }
}
