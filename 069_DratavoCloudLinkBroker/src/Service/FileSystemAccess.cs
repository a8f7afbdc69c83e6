/*
 * Resolves a path against the entry assembly's folder and returns it absolute and normalized.
 * Throws InvalidOperationException when there is no entry assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Dratavo.CloudLink.Broker.Service
{
    internal sealed class FileSystemAccess
    {
        public string GetApplicationRelativeFile(string filePath)
        {
            var entryAssembly =
                Assembly.GetEntryAssembly() ??
                throw new InvalidOperationException();

            var fileDirectory = Path.GetDirectoryName(entryAssembly.Location);
            var file = Path.GetFullPath(Path.Combine(fileDirectory, filePath));
            return file;
        }
    }
}
