/*
 * Resolves device image files and turns them into bytes plus a content type, either at full size
 * or shrunk to fit a square bound. Paths resolve against an image directory, with generic.png as
 * the fallback when an entry is blank or missing. The file and byte variants decode through
 * System.Drawing, size thumbnails with CalculateImageSize and re-encode in the source image's own
 * format. The content type comes from the file extension, or is empty when the extension is
 * unknown.
 */
using Serilog;
using Dratavo.Connect.Common.Logging;
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Dratavo.Connect.Common.CertifiedDevice;

public static class CertifiedDeviceImageUtilities
{
	public const string DefaultImageName = "generic.png";
	/// <summary>
	/// Default bound, in pixels, on the longer side of a thumbnail.
	/// </summary>
	public const int MaxSize = 250;

	private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

	public static string GetImagePath(string deviceImageDir, string relativeImagePath)
	{
		// The fallback path is built without checking that the file exists, so callers may receive
		// the path of a missing file.
		string genericImagePath = Path.Combine(deviceImageDir, DefaultImageName);
		
		if (string.IsNullOrWhiteSpace(relativeImagePath))
		{
			Log.Debug("The image path has null or empty. Generic image will be returned");
			return genericImagePath;
		}

		string absoluteImagePath = Path.Combine(deviceImageDir, relativeImagePath);
		
		if (!File.Exists(absoluteImagePath))
		{
			Log.Debug("The image file in the path {ModelPath} was not found. Generic image will be returned", absoluteImagePath);
			return genericImagePath;
		}

		return absoluteImagePath;
	}

	public static (byte[] content, string contentType) GetImageContentFromPath(string path)
	{
		// A missing file raises ArgumentException rather than FileNotFoundException.
		if (!File.Exists(path))
		{
			Log.Error("Unable to find file:{Path}", path);
			throw new ArgumentException($"Unable to find file:{path}");
		}

		(byte[], string) result;
		using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			using (Image image = Image.FromStream(fileStream))
			{
				image.Tag = fileStream.Name;
				new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType);
				contentType ??= string.Empty;
				using (var ms = new MemoryStream())
				{
					// The decoded image is re-encoded in its original format, so the bytes
					// returned are a fresh encoding rather than the file's raw bytes.
					image.Save(ms, image.RawFormat);
					result = (ms.ToArray(), contentType);
				}
			}
			fileStream.Close();
		}

		return result;
	}

	public static (byte[] content, string contentType) GetThumbnailImageFromPath(string path, int maxSize = MaxSize)
	{
		if (!File.Exists(path))
		{
			Log.Error("Unable to find file:{Path}", path);
			throw new ArgumentException($"Unable to find file:{path}");
		}

		// A size of zero or below is rejected before the file is opened.
		if(maxSize <= 0)
		{
			Log.Error("Invalid requested size:{I}", maxSize);
			throw new ArgumentException($"Invalid requested size:{maxSize}");
		}

		(byte[], string) result;
		using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			using (Image image = Image.FromStream(fileStream))
			{
				image.Tag = fileStream.Name;
				new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(path, out var contentType);
				contentType ??= string.Empty;
				var (imageWidth, imageHeight) = CalculateImageSize(maxSize, image);

				using (var ms = new MemoryStream())
				{
					Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
					// The callback only returns false and is passed because GetThumbnailImage
					// requires one.
					Image thumbNailImage = image.GetThumbnailImage(imageWidth, imageHeight, callback, IntPtr.Zero);
					thumbNailImage.Save(ms, image.RawFormat);
					result = (ms.ToArray(), contentType);
				}
			}
			fileStream.Close();
		}

		return result;
	}

	public static string GetThumbnailImageBase64(byte[] imageBytes, int maxSize = MaxSize)
	{
		// Produces the same thumbnail as GetThumbnailImage, then encodes it as Base64 text.
		var thumbNailImageBytes = GetThumbnailImage(imageBytes, maxSize);
		return  Convert.ToBase64String(thumbNailImageBytes);
	}

	public static byte[] GetThumbnailImage(byte[] imageBytes, int maxSize = MaxSize)
	{
		// Null bytes raise ArgumentException here, while an array that is not an image fails later
		// in Image.FromStream.
		if(imageBytes == null)
		{
			Log.Error("Null image bytes to get thumbnail");
			throw new ArgumentException("Null image bytes to get thumbnail");
		}

		if (maxSize <= 0)
		{
			Log.Error("Invalid requested size:{I}", maxSize);
			throw new ArgumentException($"Invalid requested size:{maxSize}");
		}

		byte[] result;
		using (var tileStream = new MemoryStream(imageBytes))
		{
			using (Image image = Image.FromStream(tileStream))
			{
				var (imageWidth, imageHeight) = CalculateImageSize(maxSize, image);

				using (var ms = new MemoryStream())
				{
					Image.GetThumbnailImageAbort callback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
					Image thumbNailImage = image.GetThumbnailImage(imageWidth, imageHeight, callback, IntPtr.Zero);
					thumbNailImage.Save(ms, image.RawFormat);
					result = ms.ToArray();
				}
			}
			tileStream.Close();
		}

		return result;
	}

	private static bool ThumbnailCallback()
	{
		return false;
	}

	/// <summary>
	/// Scales by the longer side divided by maxSize and never enlarges. For example, a 1000x500
	/// image with maxSize 250 gives a factor of 4, so it becomes 250x125. A 200x100 image gives a
	/// factor of 0.8, so its size is kept. Truncation to int rounds sides down, so a very thin
	/// image such as 1000x3 gets a height of 0.
	/// </summary>
	private static (int width, int height) CalculateImageSize(int maxSize, Image image)
	{
		var shrinkFactor = image.Size.Width > image.Size.Height ? image.Size.Width / (float)maxSize : image.Size.Height / (float)maxSize;
		var imageWidth = shrinkFactor > 1 ? (int)(image.Size.Width / shrinkFactor) : image.Size.Width;
		var imageHeight = shrinkFactor > 1 ? (int)(image.Size.Height / shrinkFactor) : image.Size.Height;
		return (imageWidth, imageHeight);
	}
}
