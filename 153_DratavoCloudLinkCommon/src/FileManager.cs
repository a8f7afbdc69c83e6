/*
 * Implements IFileManager by forwarding each call directly to the matching System.IO.File method,
 * with no checks or handling of its own.
 */
using System.IO;

namespace Dratavo.CloudLink.Common
{
    public class FileManager : IFileManager
    {
        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void WriteAllBytes(string path, byte[] array)
        {
            File.WriteAllBytes(path, array);
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }
    }
}
