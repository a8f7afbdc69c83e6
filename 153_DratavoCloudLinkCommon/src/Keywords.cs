/*
 * Shared lowercase key names kept as constants; changing a value changes every place that uses it.
 */
namespace Dratavo.CloudLink.Common
{
    public static class Keywords
    {
        public const string Id = "id";
        public const string Name = "name";
        public const string Value = "value";
        public const string Salt = "salt";
        public const string Password = "password";
    }
}
