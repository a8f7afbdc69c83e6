using Dratavo.InfoExtraction.ModelBuilders;
using Dratavo.InfoExtraction.Interfaces;
using Dratavo.InfoExtraction.Models;

namespace Dratavo.InfoExtraction.Data.Engines
{
    /// <summary>
    ///  This class is used to get the FullAppDescription of exe or dll files
    /// </summary>
    public class GetAppDescriptionExeDll : IFullApplicationDescription
    {
        /// <summary>
        /// All three parts are built from input.FilePath alone, so the path must point to the exe
        /// or dll; the package fields of the input are not used.
        /// </summary>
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
