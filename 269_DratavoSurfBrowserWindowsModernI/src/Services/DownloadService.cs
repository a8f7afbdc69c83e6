/*
 * Validates download requests and passes them to the download provider, which does the storing,
 * and reads download policy from the payload configuration that the surf payload service supplies.
 * Write methods check ids and required strings, then delegate, and hand back the provider's result
 * unchanged. The policy methods call GetPayloadConfig on every use instead of caching it here. The
 * only local state is the download path, which GetDownloadLocation may replace with a saved
 * location.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Path = System.IO.Path;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    internal sealed class DownloadService : IDownloadService
    {
        private readonly IDownloadProvider _downloadProvider;
        private readonly ISurfPayloadService _surfPayloadService;
        /// <summary>
        /// Starts as the Downloads folder under the user profile. GetDownloadLocation replaces it
        /// whenever a saved location is enabled and non-empty, and nothing sets it back.
        /// </summary>
        private string _defaultDownloadPath;
        public DownloadService(IDownloadProvider downloadProvider, ISurfPayloadService surfPayloadService)
        {
            _downloadProvider = downloadProvider ?? throw new ArgumentNullException(nameof(downloadProvider));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _defaultDownloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        /// <summary>
        /// Rejects a null model and a null or empty Url, FileName, ContentPath or MimeType before
        /// storing. The returned int is whatever the provider's AddDownload gives back.
        /// </summary>
        public int AddDownload(DownloadModel downloadModel)
        {
            if (downloadModel == null)
            {
                throw new ArgumentNullException(nameof(downloadModel));
            }
            if (string.IsNullOrEmpty(downloadModel.Url))
            {
                throw new ArgumentException(nameof(downloadModel.Url));
            }
            if (string.IsNullOrEmpty(downloadModel.FileName))
            {
                throw new ArgumentException(nameof(downloadModel.FileName));
            }
            if (string.IsNullOrEmpty(downloadModel.ContentPath))
            {
                throw new ArgumentException(nameof(downloadModel.ContentPath));
            }
            // An empty MimeType raises ArgumentNullException, while the other string checks raise
            // ArgumentException, so callers catching by type should expect both.
            if (string.IsNullOrEmpty(downloadModel.MimeType))
            {
                throw new ArgumentNullException(nameof(downloadModel.MimeType));
            }

            return _downloadProvider.AddDownload(downloadModel);
        }

        /// <summary>
        /// Targets the download by a positive id. The overload further down makes the same update
        /// keyed by file location.
        /// </summary>
        public int UpdateDownloadState(int id, string downloadState, string currentDownloadStatus)
        {
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }
            if (string.IsNullOrEmpty(currentDownloadStatus))
            {
                throw new ArgumentException(nameof(currentDownloadStatus));
            }
            if (string.IsNullOrEmpty(nameof(downloadState)))
            {
                throw new ArgumentException(nameof(downloadState));
            }
            return _downloadProvider.UpdateDownloadState(id, downloadState, currentDownloadStatus);
        }
        public bool IsDownloadDisabled()
        {
            // Any link in the configuration chain may be missing, and a missing link yields false,
            // so downloads stay enabled unless the setting is present and true.
            return _surfPayloadService.GetPayloadConfig().CvPayloadList?.CvPayload?.ApplicationSettings?.DisableDownloads ?? false;
        }

        /// <summary>
        /// Returns true unless type appears in the comma-separated ExcludedFileFormats setting.
        /// Example: "*.EXE, *.bat" becomes "exe" and "bat" after lowercasing, trimming and
        /// stripping "*.", so a type of "Exe" is lowercased to "exe", matches, and is reported as
        /// not allowed.
        /// </summary>
        public bool IsAllowedFileType(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                throw new ArgumentException(nameof(type));
            }
            const char delimiter = ',';
            string disallowedTypes = _surfPayloadService.GetPayloadConfig().CvPayloadList?.CvPayload?.ApplicationSettings?.ExcludedFileFormats;
            List<string> disallowedTypeList = disallowedTypes?
                .Split(delimiter)
                .Select(part =>
                {
                    return part.ToLower().Trim().Replace("*.", string.Empty);
                })
                .ToList();
            // With no excluded list configured, every type is allowed. The type is only
            // lowercased, not trimmed or stripped, so ".exe" does not match "exe".
            return (disallowedTypeList == null || !disallowedTypeList.Contains(type.ToLower()));
        }

        public bool IsDownloadLocationSettingsEnabled()
        {
            // A missing configuration or location section yields false.
            return _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.DownloadLocationSettings?.Enabled ?? false;
        }

        /// <summary>
        /// Returns the saved location when location settings are enabled and one is set. Otherwise
        /// it returns the current default path.
        /// </summary>
        public string GetDownloadLocation()
        {
            if(IsDownloadLocationSettingsEnabled())
            {
                var savedDownloadLocation = _surfPayloadService.GetPayloadConfig().CvPayloadList?.DownloadLocationSettings?.DownloadLocation;;
                if (!string.IsNullOrEmpty(savedDownloadLocation))
                {
                // Stored into the field, so a call made after the settings are disabled still
                // returns this saved location rather than the profile Downloads folder.
                _defaultDownloadPath = savedDownloadLocation; 
                }
            }
            return _defaultDownloadPath;
  }
  public bool IsPrintDisabled()
        {
            return _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.DisablePrint ?? false;
        }

        public ICollection<DownloadModel> GetAllDownloads()
        {
            return _downloadProvider.GetAllDownloads();
        }
        /// <summary>
        /// Requires a positive id. The long result comes straight from the provider.
        /// </summary>
        public long DeleteDownloadedFile(int downloadedFileId)
        {
            if (downloadedFileId <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(downloadedFileId));
            }
            return _downloadProvider.DeleteDownloadedFile(downloadedFileId);
        }
        /// <summary>
        /// The search term reaches the provider without checks, so the provider decides how null or
        /// empty input behaves.
        /// </summary>
        public ICollection<DownloadModel> GetFilteredDownloads(string searchTerm)
        {
            return _downloadProvider.GetFilteredDownloads(searchTerm);
        }

        /// <summary>
        /// Only a negative id is rejected here, so an id of zero reaches the provider.
        /// </summary>
        public int UpdateInterruptedReason(int id, string downloadStatus, string interruptReason)
        {
            if (id < 0)
            {
                throw new ArgumentException(nameof(id));
            }
            if (string.IsNullOrEmpty(nameof(downloadStatus)))
            {
                throw new ArgumentException(nameof(downloadStatus));
            }
            if (string.IsNullOrEmpty(nameof(interruptReason)))
            {
                throw new ArgumentException(nameof(interruptReason));
            }
            return _downloadProvider.UpdateInterruptedReason(id, downloadStatus, interruptReason);
        }
        /// <summary>
        /// Only the id is checked. Sizes, percentage and time left are passed through as given.
        /// </summary>
        public int UpdateRemainingDownloadingState(int id, ulong currentFileSize, ulong currentDownloadPercent, double timeLeft, ulong totalFileSize)
        {
            if (id <= 0)
            {
                throw new ArgumentException(nameof(id));
            }
            return _downloadProvider.UpdateRemainingDownloadingState(id, currentFileSize, currentDownloadPercent, timeLeft, totalFileSize);
        }

        /// <summary>
        /// Same update as the id overload, keyed by the file location instead. The location and the
        /// status must be non-empty.
        /// </summary>
        public int UpdateDownloadState(string location, string downloadState, string currentDownloadStatus)
        {
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException(nameof(location));
            }
            if (string.IsNullOrEmpty(currentDownloadStatus))
            {
                throw new ArgumentException(nameof(currentDownloadStatus));
            }
            if (string.IsNullOrEmpty(nameof(downloadState)))
            {
                throw new ArgumentException(nameof(downloadState));
            }
            return _downloadProvider.UpdateDownloadState(location, downloadState, currentDownloadStatus);
        }
        public int UpdateIsDownloadChunk(int id, bool isDownloadChunked)
        {
            if (id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(id));
            }
            return _downloadProvider.UpdateIsDownloadChunk(id, isDownloadChunked);
        }
        /// <summary>
        /// count must be positive. page defaults to 0 and is passed through unchecked.
        /// </summary>
        public async Task<IList<DownloadModel>> GetPaginated(string searchTerm, int count, int page = 0)
        {
            if (count <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            return await _downloadProvider.GetPaginated(searchTerm, count, page);
        }
    }
}
