/*
 * Whole-file byte reads, writes and existence checks, behind an interface.
 */
namespace Dratavo.CloudLink.Common
{
    public interface IFileManager
    {
        byte[] ReadAllBytes(string path);

        void WriteAllBytes(string path, byte[] array);

        bool Exists(string path);
    }
}
