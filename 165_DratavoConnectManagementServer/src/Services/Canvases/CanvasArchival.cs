/*
 * Packs a canvas export into a ZIP archive and reads one back. ZipAsync writes three kinds of
 * entry into the caller's stream: the canvas JSON, each device image under the DeviceImages
 * folder, and the serialized package metadata. UnzipAsync reads the canvas JSON and metadata
 * entries back. It then uses the metadata's content item ids to rebuild the image entry names and
 * hands the open archive to an image container. Images are found on import only if each ContentId
 * in the metadata matches a file name that was written under DeviceImages.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Extensions;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Archival;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.WebEntities.Canvas.ExportImport;

namespace Dratavo.Connect.ManagementServer.Services.Canvases
{
    public class CanvasArchival
    {
        private const string CanvasJsonFileName = "canvas.json";
        private const string MetadataFileName = "metadata.json";
        private const string ImagesSubFolderName = "DeviceImages";

        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Packages canvas json file and device images into the provided output as a ZIP archive.
        /// </summary>
        public static async Task ZipAsync(CanvasPackageDto canvasPackageDto, Stream outputStream)
        {
            try
            {
                // leaveOpen is true, so disposing the archive at the end of the try block writes
                // the ZIP directory but leaves outputStream open for the caller.
                using var zipArchive = new ZipArchive(outputStream, ZipArchiveMode.Create, true);

                // Add Canvas.Content
                var jsonFile = zipArchive.CreateEntry(CanvasJsonFileName);
                // The writer is disposed before the next entry is created. In Create mode only one
                // entry stream may be open at a time, so every entry must be closed before the
                // next one starts.
                await using (var sw = new StreamWriter(jsonFile.Open()))
                {
                    await sw.WriteAsync(canvasPackageDto.CanvasJson).ConfigureAwait(false);
                }

                // Add device images
                using (var imagesContainer = canvasPackageDto.Images)
                {
                    // Each pair's file name becomes the entry name under DeviceImages. Disposing
                    // imagesContainer afterwards releases the source streams it handed out.
                    foreach (var contentPair in imagesContainer.GetContent())
                    {
                        var contentId = contentPair.fileName;
                        var contentStream = contentPair.fileContents;

                        // This await using is scoped to the loop body, so each image entry is
                        // closed at the end of its iteration, before the next CreateEntry.
                        await using var contentDestinationStream = zipArchive.CreateEntry($"{ImagesSubFolderName}/{contentId}").Open();
                        // With a null count the copy runs to the end of the source stream, in 100
                        // KiB chunks, and cannot be cancelled.
                        await StreamCopyOperation.CopyToAsync(contentStream, contentDestinationStream, null, 102400, CancellationToken.None).ConfigureAwait(false);
                    }
                }

                // Add metadata
                var metadataFile = zipArchive.CreateEntry(MetadataFileName);
                // Metadata is written last and is closed before the archive is disposed at the end
                // of the try block.
                await using var fs = metadataFile.Open();
                await JsonSerializer.SerializeAsync(fs, canvasPackageDto.PackageMetadata).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown, so callers still see the failure.
                Log.Error(e, "Could not export canvas {PackageMetadataCanvasId}.", canvasPackageDto.PackageMetadata.CanvasId);
                throw;
            }
        }

        /// <summary>
        /// Unpackages a zip file containing a canvas.json file and device images.
        /// </summary>
        public static async Task<CanvasPackageDto?> UnzipAsync(Stream fileStream)
        {
            try
            {
                // Parse contents
                var zipArchive = new ZipArchive(fileStream, ZipArchiveMode.Read, true);
                var canvasJson = await zipArchive.ReadZipEntryAsStringAsync(CanvasJsonFileName).ConfigureAwait(false);
                var metadataJson = await zipArchive.ReadZipEntryAsStringAsync(MetadataFileName).ConfigureAwait(false);

                // If either entry is missing or empty, the method returns null instead of
                // throwing.
                if (string.IsNullOrEmpty(canvasJson) || string.IsNullOrEmpty(metadataJson))
                {
                    return null;
                }

                CanvasPackageMetadata? metadata;
                try
                {
                    // Malformed metadata JSON returns null without logging. Any other exception
                    // reaches the outer catch, which logs it and also returns null.
                    metadata = JsonSerializer.Deserialize<CanvasPackageMetadata>(metadataJson);
                }
                catch (JsonException)
                {
                    return null;
                }

                // Entry names are rebuilt with the same folder prefix ZipAsync uses. For example,
                // ContentId "a.png" becomes "DeviceImages/a.png".
                var fileNames = metadata.ContentItems.Select(x => $"{ImagesSubFolderName}/{x.ContentId}").ToArray();
                var images = new ZipArchiveStreamedFilesContainer(zipArchive, fileNames);

                return new CanvasPackageDto()
                {
                    CanvasJson = canvasJson,
                    PackageMetadata = metadata,
                    Images = images,
                };
            }
            catch (Exception e)
            {
                Log.Error(e, "Canvas import failed");
                return null;
            }
        }
    }
}
