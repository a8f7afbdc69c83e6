using System;
using Microsoft.Net.Http.Headers;
using System.IO;

namespace Dratavo.Connect.Common;

/// <summary>
/// Provides helper methods for processing multipart web requests.
/// </summary>
public static class MultipartRequestHelper
{
    /// <summary>
    /// Gets the boundary header from a content-type header.
    /// </summary>
    public static string? GetBoundary(MediaTypeHeaderValue mediaTypeHeader, int lengthLimit = 70)
    {
        // Quotes are stripped before the length check, so the limit applies to the bare boundary.
        // The default of 70 matches the RFC 2046 maximum.
        string boundary = HeaderUtilities.RemoveQuotes(mediaTypeHeader.Boundary).Value!;

        if (string.IsNullOrWhiteSpace(boundary))
        {
            throw new InvalidDataException("Missing content-type boundary.");
        }

        if (boundary.Length > lengthLimit)
        {
            throw new InvalidDataException($"Multipart boundary length limit {lengthLimit} exceeded.");
        }

        return boundary;
    }

    public static bool IsMultipartContentType(string? contentType)
    {
        // This is a substring match, so "multipart/" anywhere in the header counts, not only at
        // the start.
        return !string.IsNullOrEmpty(contentType)
            && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// A plain form field is form-data with neither filename nor filename*.
    /// HasFileContentDisposition is the exact complement for form-data parts.
    /// </summary>
    public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue? contentDisposition)
    {
        return contentDisposition != null
            && contentDisposition.DispositionType.Equals("form-data")
            && string.IsNullOrEmpty(contentDisposition.FileName.Value)
            && string.IsNullOrEmpty(contentDisposition.FileNameStar.Value);
    }

    public static bool HasFileContentDisposition(ContentDispositionHeaderValue? contentDisposition)
    {
        return contentDisposition != null
            && contentDisposition.DispositionType.Equals("form-data")
            && (!string.IsNullOrEmpty(contentDisposition.FileName.Value)
                || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
    }
}
