using Dratavo.Identity.Resources.Enums;

namespace Dratavo.Identity.Resources.Model
{
    /// <summary>
    /// One extension value of the application, such as its SCIM base URL.
    /// </summary>
    public class ApplicationExtension
    {
        public ApplicationExtension(ApplicationExtensionLkUp key, string value)
        {
            Key = key;
            Value = value;
        }

        public ApplicationExtensionLkUp Key { get; private set; }

        public string Value { get; private set; }
    }
}
