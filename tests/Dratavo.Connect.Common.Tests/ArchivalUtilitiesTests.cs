using System;
using System.IO;
using System.Linq;
using Dratavo.Connect.Common.Archival;
using Xunit;

namespace Dratavo.Connect.Common.Tests
{
    public class ArchivalUtilitiesTests
    {
        [Fact]
        public void CompressOlderArchivedFiles_ZipsEachCsvBesideIt_InAFolderWithADot()
        {
            // The folder name contains a dot; the zips still have to take their names from the
            // file names and stay in this folder.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "archive.v1");
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "2024-01-05Logs.csv"), "Id\n1");
                File.WriteAllText(Path.Combine(dir, "2024-01-05LogsChild.csv"), "Id\n2");

                Assert.True(new ArchivalUtilities().CompressOlderArchivedFiles(dir, archiveAllCsvs: true));

                // Only the zips remain: each csv is replaced by a zip of the same base name.
                // Sorted ordinally so the comparison is stable.
                Assert.Equal(new[] { "2024-01-05Logs.zip", "2024-01-05LogsChild.zip" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
            }
            finally
            {
                // Removes the GUID parent folder together with everything under it.
                Directory.Delete(Path.GetDirectoryName(dir)!, true);
            }
        }
    }
}
