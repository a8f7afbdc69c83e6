namespace Dratavo.Utilities.Networking.HttpClient
{
    /// <summary>
    /// Enumration used to inform a few methods with the appropriate way to indentify response content type and serialization format
    /// </summary>
    public enum RequestFormat
    {
        /// <summary>
        /// Content is Json, use the Json.Net library to determine response content and serialization type.
        /// </summary>
        Json,

        /// <summary>
        /// Content is Xml, use the XmlSerializer library to determine response content and serialization type.
        /// </summary>
        Xml
    }
}
