using Windows.ApplicationModel;

namespace Dratavo.InfoExtraction.Models
{
    /// <summary>
    /// An installed package in the app list.
    /// </summary>
    public class DropDownItem
    {
        public string DisplayName { get; set; }

        public Package Package { get; set; }
    }
}
