using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.ModelBuilders;
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Data.Engines
{
    /// <summary>
    /// Describes Windows Installer packages and PowerShell scripts: they carry no version resource,
    /// so only the file name, the signer and the hashes are known.
    /// </summary>
    public class GetAppDescriptionMsiPs1 : IFullApplicationDescription
    {
        public FullApplicationDescription GetAppFullData(InputForFullDescription input)
        {
            return new FullApplicationDescription
            {
                FileInfo = ModelBuilder.CreateFileInfoFromFilePath(input.FilePath),
                PublisherInfo = ModelBuilder.CreatePublisherInfoFromFilePath(input.FilePath),
                HashInfo = ModelBuilder.CreateHashInfoFromFilePath(input.FilePath)
            };
        }
    }
}
