namespace Dratavo.HelpDesk.Service.Activity.RestApi.Middleware
{
    using System;

    /// <summary>
    /// The parts of an inline image given as a data URI ("data:image/png;base64,...").
    /// </summary>
    public class Base64ImageParts
    {
        private const string Prefix = "data:image/";
        private const string Base64Marker = ";base64,";

        /// <summary>
        /// The image format, e.g. "png".
        /// </summary>
        public string MediaSubType { get; private set; }

        private string Base64Data { get; set; }

        public static bool TryParse(string dataUri, out Base64ImageParts parts)
        {
            parts = null;
            if (string.IsNullOrEmpty(dataUri) || !dataUri.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var markerIndex = dataUri.IndexOf(Base64Marker, StringComparison.OrdinalIgnoreCase);
            // A missing marker (-1) is rejected. So is a marker straight after the prefix, as in
            // "data:image/;base64,AAAA", which would leave an empty subtype.
            if (markerIndex <= Prefix.Length)
            {
                return false;
            }

            var candidate = new Base64ImageParts
            {
                MediaSubType = dataUri.Substring(Prefix.Length, markerIndex - Prefix.Length),
                Base64Data = dataUri.Substring(markerIndex + Base64Marker.Length)
            };
            // Decoding once here means GetImageData cannot throw FormatException after a
            // successful TryParse. An empty payload decodes to zero bytes and is accepted.
            try
            {
                candidate.GetImageData();
            }
            catch (FormatException)
            {
                return false;
            }

            parts = candidate;
            return true;
        }

        public byte[] GetImageData()
        {
            return Convert.FromBase64String(Base64Data);
        }
    }
}
