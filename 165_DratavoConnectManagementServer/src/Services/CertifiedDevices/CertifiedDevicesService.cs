/*
 * Keeps an in-memory catalogue of certified devices, read from an XML file and grouped by device
 * type id, and serves device lists, model lookups and device images from it. LoadCertifiedDevices
 * fills the catalogue dictionary and is the only method that writes to it, so the query methods
 * find nothing until it has run. Listing goes through search, sort and paging helpers that map the
 * property names "model", "make" and "devicetype" to fields. Images come from two sources: files
 * named in the catalogue entries, and uploads stored in the database under a GUID content id.
 * Whether an id parses as a GUID decides which source a request uses.
 */
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.AspNetCore.Http;
using Serilog;
using SDSC = Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.DeviceTypes;
using Dratavo.Connect.ManagementServer.Services.Helpers;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.Common.CertifiedDevice;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.WebEntities;


namespace Dratavo.Connect.ManagementServer.Services.CertifiedDevices
{
  
    public class CertifiedDevicesService : ICertifiedDevicesService
    {
        private IDeviceTypesInMemoryService DeviceTypesInMemoryService { get; }

        private IDeviceImagesDatabaseService DeviceImagesDatabaseService { get; }

        private ICanvasDatabaseService CanvasDatabaseService { get; }

        private IImageUploadRequestValidation ImageUploadRequestValidation { get; }

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        public CertifiedDevicesService(IDeviceTypesInMemoryService deviceTypesInMemoryService, IDeviceImagesDatabaseService deviceImagesDatabaseService, ICanvasDatabaseService canvasDatabaseService, IImageUploadRequestValidation imageUploadRequestValidation)
        {
            this.DeviceTypesInMemoryService = deviceTypesInMemoryService;
            this.DeviceImagesDatabaseService = deviceImagesDatabaseService;
            this.CanvasDatabaseService = canvasDatabaseService;
            this.ImageUploadRequestValidation = imageUploadRequestValidation;
        }

        #region ICertifiedDevicesService

        /// <summary>
        /// This constant is also a case label in GetPropertyFromString, so changing it changes
        /// which property name search and sort accept.
        /// </summary>
        private const string DefaultSortProperty = "model";

        /// <summary>
        /// Keys are device type ids resolved during loading. Each list keeps the file order of its
        /// entries, and nothing stops two entries of one type from having the same model.
        /// </summary>
        private readonly Dictionary<int, List<CertifiedDeviceView>> certifiedDevices = new Dictionary<int, List<CertifiedDeviceView>>();

        public PaginatedItems<CertifiedDeviceView> GetCertifiedDevices(string searchQuery, string sortProperty, bool sortAsc, int skip, int take)
        {
            // Only devices whose type id still resolves are listed. TotalCount is taken after the
            // search filter, so it counts only the matches.
            IEnumerable<CertifiedDeviceView> items = this.certifiedDevices.Values.SelectMany(x => x).Where(x => this.DeviceTypesInMemoryService.FindById(x.DeviceTypeId) != null).ToList();

            // The type filter above has already run, so an unresolved type id is dropped before
            // paging is checked.
            PaginationExtensions.ValidatePaginationParameter(skip, take);
            // ToList runs the search predicate now, so an unknown search key throws here, but only
            // when at least one device is present; with an empty list the predicate never runs.
            items = this.ApplySearchQuery(items, searchQuery).ToList();
            var totalItemCount = items.Count();
            // Sorting is lazy, so an invalid sort property throws only when the Items list is
            // built below, and never for an empty result.
            items = this.ApplySortQuery(items, sortProperty, sortAsc);

            // Example: with 35 matches, skip 20 and take 10 return matches 21 to 30, while
            // TotalCount stays 35.
            items = items.Skip(skip).Take(take);

            return new PaginatedItems<CertifiedDeviceView>()
            {
                Items = items.ToList(),
                TotalCount = totalItemCount
            };
        }

        /// <summary>
        /// Unlike GetCertifiedDevice, this never throws: an unknown type id gives null. A null
        /// model name gives the first entry of that type in file order, whatever its model.
        /// </summary>
        public CertifiedDeviceView LookupCertifiedDeviceType(int deviceTypeId, string modelName)
        {
            if (modelName is null)
            {
                if (this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView> deviceViewsOfType))
                {
                    Log.Warning("Device does not have model information, so default device image will be returned");
                    return deviceViewsOfType.FirstOrDefault();
                }

                return null;
            }
            if (this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView> devices))
            {
                // The match is case-sensitive and also accepts a catalogue model that is a
                // substring of the given name. For example, entry "X100" matches "X100-Pro", so
                // the first such entry in file order wins. Entries without a model are skipped.
                return devices.Where(v => v.Model is not null && (v.Model == modelName || modelName.Contains(v.Model))).FirstOrDefault();
            }

            return null;
        }

        public IDictionary<int, IEnumerable<CertifiedDeviceView>> FindCertifiedDevicesDictionaryByName(string modelName)
        {
            var result = new Dictionary<int, IEnumerable<CertifiedDeviceView>>();
            foreach (KeyValuePair<int, List<CertifiedDeviceView>> kvp in this.certifiedDevices)
            {
                // A null or empty model name keeps every entry that has a model. Types with no
                // kept entry are left out of the result rather than mapped to an empty list.
                var devices = kvp.Value.Where(d => d.Model is not null && (string.IsNullOrEmpty(modelName) || d.Model.ContainsIgnoreCase(modelName))).ToList();
                if (devices.Any())
                {
                    result.Add(kvp.Key, devices);
                }
            }

            return result;
        }

        /// <summary>
        /// With shouldThrow false, an unknown type gives an empty array. Otherwise models come back
        /// in file order with duplicates kept, and the null-forgiving operator lets a missing model
        /// through as null.
        /// </summary>
        public IEnumerable<string> GetSupportedModels(int deviceTypeId, bool shouldThrow = false)
        {
            List<string> supportedModels = new List<string>();
            if (!this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView>? deviceViews))
            {
                if (shouldThrow)
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
                }

                return Array.Empty<string>();
            }

            supportedModels.AddRange(deviceViews.Select(x => x.Model!));

            return supportedModels;
        }

        /// <summary>
        /// Models of all the given types are merged into one set, so duplicates across types appear
        /// once. The first unknown id throws and discards everything gathered so far. An empty
        /// input returns an empty set.
        /// </summary>
        public IEnumerable<string> GetSupportedModels(IEnumerable<int> deviceTypeIds)
        {
            var supportedModels = new HashSet<string>();
            foreach (var deviceTypeId in deviceTypeIds)
            {
                if (!this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView>? deviceViews))
                {
                    throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid certified device type id '{deviceTypeId}'");
                }

                supportedModels.UnionWith(deviceViews.Select(x => x.Model!));
            }

            return supportedModels;
        }

        #endregion

        #region ICertifiedDevicesInitializer

        /// <summary>
        /// initialize certified device list from IDT and certified device list file.
        /// </summary>
        public void LoadCertifiedDevices()
        {
            // Each entry's internal type id is resolved through the type service, and entries
            // whose type is not found are dropped without a log. Entries are appended to existing
            // lists and nothing is cleared first.
            foreach (CertifiedDeviceView device in this.LoadCertifiedDevicesFromFile(MSParameterInfo.CertifiedDevicesFile).Devices)
            {
                SDSC.DeviceType deviceType = this.DeviceTypesInMemoryService.FindByInternalId(device.DeviceTypeInternalId);
                if (deviceType != null)
                {
                    // The resolved id and name are written onto the deserialized entry.
                    // GetCertifiedDevices later filters on this id, and the "devicetype" search
                    // and sort read this name.
                    device.DeviceTypeId = deviceType.Id;
                    device.DeviceTypeName = deviceType.Name;
                    if (!this.certifiedDevices.TryGetValue(deviceType.Id, out List<CertifiedDeviceView> devicesOfType))
                    {
                        devicesOfType = new List<CertifiedDeviceView>(); 
                        this.certifiedDevices.Add(deviceType.Id, devicesOfType);
                    }

                    devicesOfType.Add(device);
                }
            }

            // Mark any not certified IDT types as not lockdownable
            this.DeviceTypesInMemoryService.DeactivateNonCertifiedDeviceTypes(this.certifiedDevices.Keys);
        }

        /// <summary>
        /// Load a certified dvice list file. This file list devices that can be locked down.
        /// </summary>
        /// <param name="file">-file path of the file</param>
        /// <returns>- instance of the file</returns>
        public WebEntities.CertifiedDevices LoadCertifiedDevicesFromFile(string file)
        {
            // A missing file raises the not-found argument error. XML that cannot be deserialized
            // makes XmlSerializer throw, and that exception propagates from here.
            if (!File.Exists(file))
            {
                Log.Error("Failed to find certified devices file with path:${File}", file);
                throw new InvalidArgumentException(ErrorCode.CertifiedDevicelistEmptyOrNotFound, "Certified Device List does not exist");
            }

            var serializer = new XmlSerializer(typeof(WebEntities.CertifiedDevices));
            var fs = new FileStream(file, FileMode.Open);
            var certifiedDevices = (WebEntities.CertifiedDevices)serializer.Deserialize(fs);
            fs.Close();
            return certifiedDevices;
        }

        /// <summary>
        /// Returns the dictionary's live key collection, not a copy.
        /// </summary>
        public IEnumerable<int> GetCertifiedTypes() => this.certifiedDevices.Keys;
        #endregion

        #region IDeviceImagesService
        /// <summary>
        /// Uploads image taken from Efficient upload dropzone
        /// </summary>
        public async Task UploadDeviceImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string imageName, HttpRequest request)
        {
            // All four checks run before the try block, so their own exceptions reach the caller
            // unchanged. Only failures inside the try are turned into the invalid-image error.
            this.ValidateDeviceTypeId(deviceTypeId);
            this.ImageUploadRequestValidation.ValidateContent(request);
            this.ImageUploadRequestValidation.ValidateName(imageName);
            // 5242880 is 5 × 1024 × 1024 and is handed to the size check.
            this.ImageUploadRequestValidation.ValidateSize(request, 5242880);

            try
            {
                Log.Debug("Successfully completed reading image file");
                // Every file in the form is stored under the same imageName, each with its own new
                // content id. If a later file fails, the save calls made for earlier files have
                // already run.
                foreach (var file in request.Form.Files)
                {
                    using var fileStream = file.OpenReadStream();
                    using var memStream = new MemoryStream();
                    await file.CopyToAsync(memStream).ConfigureAwait(false);

                    // Rewinding lets the format check read the copied bytes from the start.
                    // ToArray below copies the whole buffer whatever the position.
                    memStream.Position = 0;
                    this.ImageUploadRequestValidation.ValidateImageFormat(memStream);
                    
                    // A GUID content id marks the image as a database upload. ValidateContentId
                    // and GetDeviceCarouselImageFromIdAsync rely on that format to tell it apart
                    // from a catalogue file path.
                    var entry = new SDSC::DeviceImage
                    {
                        Name = imageName,
                        DeviceTypeId = deviceTypeId,
                        ContentId = Guid.NewGuid().ToString(),
                        Content = memStream.ToArray(),
                        ContentType = file.Headers.ContentType,
                        DisplayedOn = SDSC::DisplayedOn.Both
                    };

                    await this.DeviceImagesDatabaseService.SaveImageAsync(dbContext, entry).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error occurred while uploading due to user cancel or fault: {EMessage}", e.Message);
                throw new InvalidArgumentException(ErrorCode.DeviceTypeInvalidUploadedImage, "Invalid image format or broken file");
            }
        }

        /// <summary>
        /// Builds thumbnails of the catalogue carousel files first, then appends database uploads
        /// for the type. A type missing from the catalogue throws inside the try; the error is
        /// logged there, so only database images are returned.
        /// </summary>
        public List<ThumbnailImageView> GetDeviceThumbnailImages(ApplicationDbContext dbContext, int deviceTypeId)
        {
            var defaultImagePath = Path.Combine(MSParameterInfo.DeviceImagesDir!, "generic.png");
            var thumbnailImages = new List<ThumbnailImageView>();
            try
            {
                // Only the first device for each distinct main image is kept, so carousel images
                // of other devices that share a main image are not visited.
                var certDevices = this.GetCertifiedDevicesFromType(deviceTypeId)
                    .GroupBy(p => p.Image)
                    .Select(g => g.FirstOrDefault())
                    .ToList();

                foreach (var device in certDevices)
                {
                    if (device.CarouselImages == null)
                    {
                        continue;
                    }

                    foreach (var carouselImagePath in device.CarouselImages)
                    {
                        // A carousel path that is already listed is skipped, so each Id appears
                        // once among the file-based thumbnails.
                        if (thumbnailImages.Any(item => item.Id == carouselImagePath))
                        {
                            continue;
                        }

                        var fullPath = CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir, carouselImagePath);
                        // A path that resolves to the generic image in the images directory is
                        // left out of the thumbnails.
                        if (fullPath.Equals(defaultImagePath))
                        {
                            continue;
                        }

                        var deviceImageView = new ThumbnailImageView
                        {
                            Id = carouselImagePath,
                            Name = Path.GetFileName(carouselImagePath)
                        };
                        (var content, string contentType) = CertifiedDeviceImageUtilities.GetThumbnailImageFromPath(fullPath, 100);
                        deviceImageView.Content = Convert.ToBase64String(content);
                        deviceImageView.ContentType = contentType;

                        thumbnailImages.Add(deviceImageView);
                    }
                }
            }
            catch (Exception er)
            {
                // This catch also takes failures from thumbnail creation, which stops the
                // remaining loop. Thumbnails added before the failure are kept and the database
                // images are still appended.
                Log.Error("Un-certified device type: {EMessage}", er.Message);
            }

            // Also get images uploaded from drag-drop
            GetThumbnailImagesFromDatabase(dbContext, deviceTypeId, thumbnailImages);
            return thumbnailImages;
        }

        public async Task RenameImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId, string name)
        {
            // The content id must parse as a GUID, so only database uploads can be renamed, never
            // catalogue file images.
            this.ValidateDeviceTypeId(deviceTypeId);
            this.ValidateContentId(contentId);

            await this.DeviceImagesDatabaseService.RenameImageAsync(dbContext, deviceTypeId, contentId, name).ConfigureAwait(false);
        }

        public async Task DeleteImageAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId)
        {
            this.ValidateDeviceTypeId(deviceTypeId);
            this.ValidateContentId(contentId);
            // Deletion is refused while any canvas still uses the image, and this check runs
            // before the delete call.
            await this.ValidateImageUsedInCanvasAsync(dbContext, contentId).ConfigureAwait(false);

            await this.DeviceImagesDatabaseService.DeleteImageAsync(dbContext, deviceTypeId, contentId).ConfigureAwait(false);
        }

        public (byte[] imageBuffer, string mimeType) GetDeviceImage(int deviceTypeId, string modelName)
        {
            // GetCertifiedDevice throws for a blank model, an unknown type or an unmatched model,
            // so the result here is never null.
            var certifiedDevice = this.GetCertifiedDevice(deviceTypeId, modelName);
            var imagePath = CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir, certifiedDevice?.Image);
            return CertifiedDeviceImageUtilities.GetThumbnailImageFromPath(imagePath, 250);
        }

        public (byte[] imageContent, string contentType, int collectionSize) GetDeviceCarouselImage(int deviceTypeId, string modelName, int index)
        {
            var certifiedDevice = this.GetCertifiedDevice(deviceTypeId, modelName);

            // An index outside the carousel falls back to an empty buffer, "image/jpeg" and a
            // count of 0. For example, with 3 images, index 3 returns the fallback.
            if (index >= 0 && index < certifiedDevice.CarouselImages.Count)
            {
                var filePath = CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir, certifiedDevice.CarouselImages[index]);
                (var content, string contentType) = CertifiedDeviceImageUtilities.GetImageContentFromPath(filePath);
                return (content, contentType, certifiedDevice.CarouselImages.Count);
            }

            return (Array.Empty<byte>(), "image/jpeg", 0);
        }

        public async Task<(byte[] imageBuffer, string mimeType)> GetDeviceCarouselImageFromIdAsync(ApplicationDbContext dbContext, int deviceTypeId, string contentId)
        {
            this.ValidateDeviceTypeId(deviceTypeId);
            // Ids that parse as GUIDs are read from the database. Any other id is treated as part
            // of a file path, and the first distinct carousel path containing it is used; for
            // example, "front" matches "devices/a/front.png". That branch throws if the type is
            // not in the catalogue.
            if (Guid.TryParse(contentId, out var _))
            {
                return await this.DeviceImagesDatabaseService.GetImageAsync(dbContext, deviceTypeId, contentId).ConfigureAwait(false);
            }

            string filePath = this.GetCertifiedDevicesFromType(deviceTypeId)
              .SelectMany(d => d.CarouselImages)
              .Distinct()
              .FirstOrDefault(x => x.Contains(contentId));

            if (filePath != null)
            {
                var path = CertifiedDeviceImageUtilities.GetImagePath(MSParameterInfo.DeviceImagesDir, filePath);
                (var content, string contentType) = CertifiedDeviceImageUtilities.GetImageContentFromPath(path);
                return (content, contentType);
            }

            return (Array.Empty<byte>(), "image/jpeg");
        }
        #endregion

        #region helpers

        /// <summary>
        /// Unlike LookupCertifiedDeviceType, this needs a non-blank model name and an exact match
        /// that ignores case, and it throws instead of returning null.
        /// </summary>
        private CertifiedDeviceView GetCertifiedDevice(int deviceTypeId, string modelName)
        {
            if (string.IsNullOrWhiteSpace(modelName))
            {
                Log.Error("Null or empty model name");
                throw new InvalidArgumentException(ErrorCode.InvalidModelName, "Null or empty model name");
            }

            if (!this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView>? deviceViews))
            {
                Log.Error("Invalid device type id '{DeviceTypeId}'", deviceTypeId);
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
            }

            CertifiedDeviceView deviceView = deviceViews.Find(n => n.Model.Equals(modelName, StringComparison.InvariantCultureIgnoreCase));
            if (deviceView is null)
            {
                Log.Error("Invalid device model name '{ModelName}'", modelName);
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceModel, modelName, "Invalid device model name '" + modelName + "'");
            }

            return deviceView;
        }

        /// <summary>
        /// Returns the stored list itself, so callers must not change it.
        /// </summary>
        private List<CertifiedDeviceView> GetCertifiedDevicesFromType(int deviceTypeId)
        {
            if (!this.certifiedDevices.TryGetValue(deviceTypeId, out List<CertifiedDeviceView> deviceViews))
            {
                Log.Error("Invalid device type id '{DeviceTypeId}'", deviceTypeId);
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
            }

            return deviceViews;
        }

        private IEnumerable<CertifiedDeviceView> ApplySearchQuery(IEnumerable<CertifiedDeviceView> devices, string searchQuery)
        {
            // A null or empty query returns the input sequence unchanged.
            if (string.IsNullOrEmpty(searchQuery))
            {
                return devices;
            }

            (var queryKey, var queryParameter) = PaginationExtensions.ParseQueryParameter(searchQuery, ErrorCode.CertifiedDeviceMalformedSearchQuery);
            // The key is resolved for each device, so an unknown key throws as soon as the
            // predicate first runs. Devices whose property is null never match, and matching is an
            // ordinal, case-insensitive substring test.
            return devices.Where(d =>
            {
                var property = GetPropertyFromString(d, queryKey, ErrorCode.CertifiedDeviceMalformedSearchQuery);
                return (property != null) && property.Contains(queryParameter, StringComparison.OrdinalIgnoreCase);
            });
        }

        private IEnumerable<CertifiedDeviceView> ApplySortQuery(IEnumerable<CertifiedDeviceView> devices, string sortProperty, bool sortAsc)
        {
            // A blank sort property falls back to sorting by model.
            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                sortProperty = DefaultSortProperty;
            }

            // The key selector runs during enumeration, so an invalid property throws with the
            // sort error code only when the result is enumerated.
            devices = sortAsc
                ? devices.OrderBy(d => GetPropertyFromString(d, sortProperty, ErrorCode.InvalidSortProperty))
                : devices.OrderByDescending(d => GetPropertyFromString(d, sortProperty, ErrorCode.InvalidSortProperty));
            return devices;
        }

        private string GetPropertyFromString(CertifiedDeviceView deviceView, string property, ErrorCode errorCode)
        {
            // ToLower makes the accepted names case-insensitive. A null property becomes the empty
            // string, reaches the default case and throws with the caller's error code.
            switch (property?.ToLower() ?? string.Empty)
            {
                case DefaultSortProperty:
                    return deviceView.Model;
                case "make":
                    return deviceView.Make;
                case "devicetype":
                    return deviceView.DeviceTypeName;
                default:
                    throw new InvalidArgumentException(errorCode, $"Invalid property: {property}");
            }
        }

        private void GetThumbnailImagesFromDatabase(ApplicationDbContext dbContext, int deviceTypeId, List<ThumbnailImageView> imageViewList)
        {
            // This enumerates every upload row for the type straight from the context, with no
            // check against the file-based thumbnails already in the list.
            foreach (var image in dbContext.DeviceImages.Where(di => di.DeviceTypeId == deviceTypeId))
            {
                try
                {
                    var deviceImageView = new ThumbnailImageView
                    {
                        Id = image.ContentId,
                        Name = image.Name,
                        Content = CertifiedDeviceImageUtilities.GetThumbnailImageBase64(image.Content, 250),
                        ContentType = image.ContentType
                    };

                    imageViewList.Add(deviceImageView);
                }
                catch (Exception er)
                {
                    Log.Error("There was an error during make thumbnail {Name} for deviceType {DeviceTypeId}: {EMessage}", image.Name, deviceTypeId, er.Message);
                }
            }
        }

        /// <summary>
        /// The check asks the in-memory type service, not the certified dictionary, so a type that
        /// is absent from the certified list can still pass.
        /// </summary>
        private void ValidateDeviceTypeId(int deviceTypeId)
        {
            if (this.DeviceTypesInMemoryService.FindById(deviceTypeId, true) == null)
            {
                throw new EntityNotFoundException(ErrorCode.NotFoundDeviceType, deviceTypeId, $"Invalid device type id '{deviceTypeId}'");
            }
        }

        private void ValidateContentId(string contentId)
        {
            // Only GUID-shaped ids pass, which matches how UploadDeviceImageAsync creates content
            // ids.
            if (!Guid.TryParse(contentId, out var _))
            {
                Log.Error("Content id: {ContentId} has invalid format", contentId);

                throw new InvalidArgumentException(ErrorCode.CanvasInvalidContentId, "ContentId", "ContentId has invalid format");
            }
        }

        private async Task ValidateImageUsedInCanvasAsync(ApplicationDbContext dbContext, string contentId)
        {
            var canvases = await this.CanvasDatabaseService.GetCanvasesUsingImageAsync(dbContext, contentId).ConfigureAwait(false);
            // One canvas using the image is enough to block the operation.
            if (canvases.Count > 0)
            {
                Log.Error("Content id {ContentId} is used in canvases", contentId);
                throw new InvalidArgumentException(ErrorCode.DeviceTypeImageUsedInCanvas, "ContentId", "Image is used in Canvas");
            }
        }
        #endregion

    }
}
