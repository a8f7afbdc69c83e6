namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// The dynamic-registration setup of the current application: its API suffix and base URL, the
    /// registration endpoints and the extension values.
    /// </summary>
    public class ApplicationDynamicRegistrationRequest
    {
        public ApplicationDynamicRegistrationRequest(string apiAddressSuffix, string applicationBaseUrl, List<ApplicationDynamicRegistrationEndPoints> dynamicRegistrationEndPoints, List<ApplicationExtension> extension)
        {
            ApiAddressSuffix = apiAddressSuffix;
            ApplicationBaseUrl = applicationBaseUrl;
            DynamicRegistrationEndPoints = dynamicRegistrationEndPoints;
            Extension = extension;
        }

        public string ApiAddressSuffix { get; private set; }

        public string ApplicationBaseUrl { get; private set; }

        public List<ApplicationDynamicRegistrationEndPoints> DynamicRegistrationEndPoints { get; private set; }

        public List<ApplicationExtension> Extension { get; private set; }
    }
}
