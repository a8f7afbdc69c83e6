/*
 * Branding settings: an optional logo image with its type and optional login text, each with its
 * own enable flag.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public class Branding
    {
        public bool IsLogoEnabled { get; set; }
        public byte[] LogoImage { get; set; }
        public string LogoImageType { get; set; }
        public bool IsLoginTextEnabled { get; set; }
        public string LoginText { get; set; }
    }
}
