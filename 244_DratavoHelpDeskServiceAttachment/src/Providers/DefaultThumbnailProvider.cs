/*
 * Builds, caches and serves thumbnail images for attachments kept in the upload folder.
 * GetThumbnail turns an attachment id into a cache path that encodes the requested size. It loads
 * that file if it exists; otherwise CreateThumbnail picks video, image or fallback handling from
 * the file-name extension and writes real thumbnails to that path. The result is re-encoded into a
 * rewound PNG or GIF stream. Video frames come from FFmpeg: a single still frame, or an animated
 * GIF sized during conversion when the "GifThumbnail" toggle is on. DeleteThumbnails removes the
 * cached files by matching the same naming pattern.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Service.Attachment.RestApi.Properties;
using log4net;
using NReco.VideoConverter;
using NReco.VideoInfo;

namespace Dratavo.HelpDesk.Service.Attachment.RestApi.Providers
{
    public class DefaultThumbnailProvider : IThumbnailProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DefaultThumbnailProvider));

        /// <summary>
        /// Output format handed to FFmpeg when the GifThumbnail toggle asks for an animated
        /// thumbnail.
        /// </summary>
        private const string OutputAnimatedFormat = "gif";

        // Dependency
        public DefaultThumbnailProvider(IFolderProvider folderProvider)
        {
            FolderProvider = folderProvider;
        }

        /// <summary>
        /// Supplies the upload folder through UploadsPath, which asks for the path again on every
        /// access instead of caching it.
        /// </summary>
        private IFolderProvider FolderProvider { get; set; }

        private string UploadsPath
        {
            get { return FolderProvider.GetUploadPath(); }
        }

        /// <summary>
        /// Only the extension "MP4" counts as video, in any case, because GetExtension upper-cases
        /// it: "clip.mp4" is true and "clip.mov" is false.
        /// </summary>
        private static bool IsVideo(string filename)
        {
            Log.TraceBegin();
            var result = false;

            var extension = GetExtension(filename);

            if (extension == "MP4")
            {
                result = true;
            }

            Log.TraceEnd();
            return result;

        }

        /// <summary>
        /// Returns the upper-cased text after the last dot, so "a.tar.gz" gives "GZ". A name with
        /// no dot comes back whole: "readme" gives "README".
        /// </summary>
        private static string GetExtension(string filename)
        {
            Log.TraceBegin();

            var extension = filename.ToUpperInvariant().Split('.').LastOrDefault();

            Log.TraceEnd();
            return extension;
        }

        private static bool IsImage(string filename)
        {
            Log.TraceBegin();
            var result = false;

            // Same extraction as GetExtension, repeated inline.
            var extension = filename.ToUpperInvariant().Split('.').LastOrDefault();

            switch (extension)
            {
                case "JPG":
                case "JPEG":
                case "JPE":
                case "JIF":
                case "JFIF":
                case "PNG":
                case "GIF":
                case "BMP":
                    result = true;
                    break;
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Works on copies through the ref overload, so the caller's requested width and height
        /// stay as passed and only the out values carry the filled-in size.
        /// </summary>
        private static void GetThumbnailDimensions(int? width, int? height, int imageWidth, int imageHeight, out int? localWidth, out int? localHeight)
        {

            UpdateThumbnailDimensions(ref width, ref height, imageWidth, imageHeight);

            localWidth = width;
            localHeight = height;
        }

        /// <summary>
        /// Fills in missing sides from the source aspect ratio using integer arithmetic. For an
        /// 800x600 source with nothing requested, width becomes 42 and height becomes 42*600/800 =
        /// 31, truncated from 31.5. A square source sends the tie to height. If only width 100 is
        /// given, height becomes 75. When both sides are given they are kept as they are, so the
        /// aspect ratio may change.
        /// </summary>
        private static void UpdateThumbnailDimensions(ref int? width, ref int? height, int? imageWidth, int? imageHeight)
        {
            Log.TraceBegin();

            // if nothing passed, the longer side of the image defaults to 42
            if (!height.HasValue && !width.HasValue)
            {
                if (imageWidth != null && imageHeight != null)
                {
                    if (imageWidth > imageHeight)
                    {
                        width = 42;
                    }
                    else
                    {
                        height = 42;
                    }
                }
                else
                {
                    // Without source dimensions there is no ratio to follow, so a 42x42 square is
                    // used.
                    width = height = 42;
                }
            }

            if (!height.HasValue)
            {
                Log.InfoFormat("{0} is calculated based on the {1} and original image aspect ratio", "height", "width");
                height = (width * imageHeight) / imageWidth;
            }

            if (!width.HasValue)
            {
                Log.InfoFormat("{0} is calculated based on the {1} and original image aspect ratio", "width", "height");
                width = (height * imageWidth) / imageHeight;
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Encodes the requested size into the cache name, with a missing side written as 0. For
        /// example, "up/abc.png" with width 100 and no height becomes
        /// "up/abc_width100_height0.thumb". Each size request therefore gets its own file.
        /// </summary>
        private static string ConstructThumbnailFilePath(int? width, int? height, string filePath)
        {
            Log.TraceBegin();

            filePath = RemoveExtension(filePath);

            var result = Path.ChangeExtension(
                string.Format(CultureInfo.InvariantCulture, "{0}_width{1}_height{2}", filePath, width ?? 0, height ?? 0), "thumb");

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Cuts at the last dot only when Path.HasExtension finds one, so "abc.tar.gz" becomes
        /// "abc.tar" and "abc" stays unchanged.
        /// </summary>
        private static string RemoveExtension(string filePath)
        {
            if (Path.HasExtension(filePath))
            {
                filePath = filePath.Substring(0, filePath.LastIndexOf('.'));
            }
            return filePath;
        }

        /// <summary>
        /// Collects FFmpeg output in memory. saveFile is set to false only when the generic
        /// attachment icon is returned, which tells CreateThumbnail not to cache it.
        /// </summary>
        private static Image CreateThumbnailFromVideo(int? width, int? height, string filePath, string inputFormat,
            out bool saveFile)
        {
            Log.TraceBegin();

            saveFile = true;
            Image thumbImage;

            using (var stream = new MemoryStream())
            {
                // A missing source file leaves the stream empty, which leads to the icon fallback
                // below.
                if (File.Exists(filePath))
                {
                    try
                    {
                        var converter = new FFMpegConverter();
                        Log.Info("Attempting to get a screenshot from a video");

                        if (!FeatureToggles.IsEnabled("GifThumbnail"))
                        {
                            converter.GetVideoThumbnail(filePath, stream);
                        }
                        else
                        {
                            var ffProbe = new FFProbe();
                            var info = ffProbe.GetMediaInfo(filePath);

                            // These stay 1x1 when no stream reports the codec type "video", so the
                            // size calculation then treats the source as square.
                            int actualWidth = 1;
                            int actualHeight = 1;

                            foreach (var stream_info in info.Streams)
                            {
                                // Stops at the first video stream, so its size sets the aspect
                                // ratio.
                                if (stream_info.CodecType.Equals("video", StringComparison.OrdinalIgnoreCase))
                                {
                                    actualWidth = stream_info.Width;
                                    actualHeight = stream_info.Height;
                                    break;
                                }
                            }

                            int? localWidth;
                            int? localHeight;

                            GetThumbnailDimensions(width, height, actualWidth, actualHeight, out localWidth, out localHeight);

                            var convertSettings = new ConvertSettings();

                            if (localWidth.HasValue && localHeight.HasValue)
                            {
                                convertSettings.SetVideoFrameSize(localWidth.Value, localHeight.Value);
                            }

                            converter.ConvertMedia(filePath, inputFormat, stream, OutputAnimatedFormat, convertSettings);
                        }
                    }
                    catch (FFMpegException ex)
                    {
                        // Only FFmpeg failures are caught. The stream length checked next decides
                        // whether anything usable was produced.
                        Log.Error(ex.Message);
                    }
                }

                if (stream.Length > 0)
                {
                    // Decodes from a separate copy of the bytes, because the using block disposes
                    // the outer stream and a GDI+ Image needs its source stream to stay open for
                    // the image's lifetime.
                    thumbImage = Image.FromStream(new MemoryStream(stream.ToArray()));

                    // With the toggle on, FFmpeg already sized the GIF during conversion, so only
                    // the still frame is scaled here.
                    if (!FeatureToggles.IsEnabled("GifThumbnail"))
                    {
                        thumbImage = GetThumbnailImage(width, height, thumbImage);
                    }
                }
                else
                {
                    Log.Info("Getting a screenshot from a video did not work, reverting to default thumbnail.");
                    // Returns the bundled attachment icon. CreateThumbnail rescales it on each
                    // call and does not write it to the cache.
                    thumbImage = Resources.Attachment;
                    saveFile = false;
                }
            }

            Log.TraceEnd();
            return thumbImage;
        }

        /// <summary>
        /// Fills in the missing sides, then asks GDI+ for a scaled copy. The abort callback always
        /// returns false. A side that is still null raises ArgumentNullException naming that side.
        /// </summary>
        private static Image GetThumbnailImage(int? width, int? height, Image image)
        {
            Log.TraceBegin();

            UpdateThumbnailDimensions(ref width, ref height, image.Width, image.Height);

            Image thumbnailImage;

            if (width != null && height != null)
            {
                thumbnailImage = image.GetThumbnailImage(width.Value, height.Value, () => false, IntPtr.Zero);
            }
            else
            {
                var name = "height";
                if (width == null)
                {
                    name = "width";
                }
                throw new ArgumentNullException(name);
            }

            Log.TraceEnd();
            return thumbnailImage;
        }

        /// <summary>
        /// Decodes the source from disk and scales it. The finally block disposes the decoded
        /// source whatever the outcome, while the returned thumbnail is a separate image.
        /// </summary>
        private static Image CreateThumbnailFromImage(int? width, int? height, string filePath, out bool saveFile)
        {
            Log.TraceBegin();

            saveFile = true;
            Image thumbImage = null;
            Image image = null;
            try
            {
                image = Image.FromFile(filePath);

                thumbImage = GetThumbnailImage(width, height, image);
            }
            catch (OutOfMemoryException ex)
            {
                // Image.FromFile reports an unsupported or corrupt file as OutOfMemoryException,
                // so an undecodable upload ends up here.
                Log.Error(ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Log.Error(ex.Message);
            }
            catch (ArgumentException ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                image?.Dispose();
            }

            // Any caught failure leaves thumbImage null, so the icon is returned and marked as not
            // to be saved.
            if (thumbImage == null)
            {
                thumbImage = Resources.Attachment;
                saveFile = false;
            }

            Log.TraceEnd();
            return thumbImage;
        }

        private static void SaveImageFile(string thumbFilePath, Image thumbImage)
        {
            Log.TraceBegin();

            if (thumbImage != null)
            {
                // Only the path is passed, so the ".thumb" extension does not choose the encoder.
                thumbImage.Save(thumbFilePath);
            }
            else
            {
                throw new ArgumentNullException("thumbImage");
            }
            Log.TraceEnd();
        }

        /// <summary>
        /// Re-encodes the image as PNG when it has one frame and as GIF when it has several. With
        /// the toggle off, the image is first copied at its own size through GetThumbnailImage.
        /// With the toggle on, the loaded image is encoded directly, so the frames of an animated
        /// GIF are kept.
        /// </summary>
        private static MemoryStream GetImageStream(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (!FeatureToggles.IsEnabled("GifThumbnail"))
            {
                image = image.GetThumbnailImage(image.Width, image.Height, () => false, IntPtr.Zero);
            }

            var imageStream = new MemoryStream();

            // Counts frames along the first frame dimension the image reports.
            if (image.GetFrameCount(new FrameDimension(image.FrameDimensionsList[0])) == 1)
            {
                image.Save(imageStream, ImageFormat.Png);
            }
            else
            {
                image.Save(imageStream, ImageFormat.Gif);
            }

            // Rewind stream
            imageStream.Position = 0;

            return imageStream;
        }


        #region IThumbnailProvider members
        /// <summary>
        /// The caller owns the returned stream. If there is no cached file and fileName is empty,
        /// CreateThumbnail returns null and GetImageStream throws ArgumentNullException.
        /// </summary>
        public Stream GetThumbnail(string attachmentId, string fileName, int? width, int? height)
        {
            Log.TraceBegin();

            if (attachmentId == null)
            {
                throw new ArgumentNullException("attachmentId");
            }
            // Null and empty ids are rejected separately, with different exception types.
            if (attachmentId.IsNullOrEmpty())
            {
                throw new ArgumentException(Resources.DefaultThumbnailProviderl_no_attachment_specified, "attachmentId");
            }

            Image image;

            var filePath = Path.Combine(UploadsPath, attachmentId);
            var thumbFilePath = ConstructThumbnailFilePath(width, height, filePath);

            if (!File.Exists(thumbFilePath))
            {
                Log.Info("Thumbnail file was not found, attempting to create one.");
                // Passes the cache path computed here, so the write and later lookups use the same
                // name.
                image = CreateThumbnail(fileName, filePath, width, height, thumbFilePath);
            }
            else
            {
                Log.Info("Thumbnail file found, loading it.");
                image = Image.FromFile(thumbFilePath);
            }

            var stream = GetImageStream(image);
            // The stream already holds the encoded bytes, so the source image can be released
            // here.
            image?.Dispose();

            Log.TraceEnd();

            return stream;
        }

        public Image CreateThumbnail(string fileName, string filePath)
        {
            // Leaving thumbFilePath null makes the full overload derive it from filePath and the
            // size.
            return CreateThumbnail(fileName, filePath, null, null);
        }

        public Image CreateThumbnail(string fileName, string filePath, int? width, int? height)
        {
            return CreateThumbnail(fileName, filePath, width, height, null);
        }

        /// <summary>
        /// Handles videos before images and treats every other name as a plain file. Only results
        /// marked saveFile are written to thumbFilePath. Fallback icons are scaled to the request
        /// and returned without being cached.
        /// </summary>
        public Image CreateThumbnail(string fileName, string filePath, int? width, int? height, string thumbFilePath)
        {
            Log.TraceBegin();

            if (thumbFilePath == null)
            {
                thumbFilePath = ConstructThumbnailFilePath(width, height, filePath);
            }

            Image thumbImage = null;

            // If no file name is given, return null
            if (!fileName.IsNullOrEmpty())
            {
                bool saveFile;
                Image image;

                if (IsVideo(fileName))
                {
                    Log.Info("Creating a thumbnail for a video");

                    // The upper-cased extension, such as "MP4", becomes FFmpeg's input format.
                    var inputFormat = GetExtension(fileName);
                    image = CreateThumbnailFromVideo(width, height, filePath, inputFormat, out saveFile);
                }
                else if (IsImage(fileName))
                {
                    Log.Info("Creating a thumbnail for an image");
                    image = CreateThumbnailFromImage(width, height, filePath, out saveFile);
                }
                else
                {
                    Log.Info("Creating a thumbnail for a file");
                    image = Resources.Attachment;
                    saveFile = false;
                }

                if (saveFile)
                {
                    thumbImage = image;
                    SaveImageFile(thumbFilePath, thumbImage);
                }
                else
                {
                    // Scales the icon to the requested size.
                    thumbImage = GetThumbnailImage(width, height, image);
                }
            }

            Log.TraceEnd();
            return thumbImage;
        }

        /// <summary>
        /// Strips the extension so that an id such as "abc.png" matches files named
        /// "abc_width*_height*.thumb", the pattern ConstructThumbnailFilePath produces. If deleting
        /// one file fails, the error is logged and the loop moves on.
        /// </summary>
        public void DeleteThumbnails(string attachmentId)
        {
            Log.TraceBegin();

            // Remove the extension
            attachmentId = RemoveExtension(attachmentId);

            // Select all of the thumbnails
            var searchPattern = string.Format(CultureInfo.InvariantCulture, "{0}_width*_height*.thumb", attachmentId);

            var directory = new DirectoryInfo(UploadsPath);
            foreach (var file in directory.EnumerateFiles(searchPattern))
            {
                try
                {
                    // Delete thumbnail file
                    file.Delete();
                }
                catch (IOException ex)
                {
                    Log.Error(ex.Message);
                }
                catch (SecurityException ex)
                {
                    Log.Error(ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Error(ex.Message);
                }
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Scales the attachment icon with the same sizing rules as real thumbnails and encodes it,
        /// without touching the cache.
        /// </summary>
        public Stream GetDefaultThumbnail(int? width, int? height)
        {
            Log.TraceBegin();
            var image = Resources.Attachment;
            var stream = GetImageStream(GetThumbnailImage(width, height, image));
            Log.TraceEnd();
            return stream;
        }
        #endregion
    }
}
