using Windows.ApplicationModel;

namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// What to describe: a file, or an installed package with its display name.
    /// </summary>
    public class InputForFullDescription
    {
        public string FilePath { get; set; }

        public Package Package { get; set; }

        public string PackageDisplayName { get; set; }
    }
}
