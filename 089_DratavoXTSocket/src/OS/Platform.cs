/*
 * Supported operating systems; Unsupported is 0, the enum's default value.
 */
namespace Dratavo.XTSocket.OS
{
    public enum Platform
    {
        Unsupported,
        Windows,
        Linux,

    }
}
