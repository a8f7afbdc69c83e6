/*
 * Holds three publisher fields whose DisplayName attributes label the rows MainViewModel builds by
 * reflection.
 */
using System.ComponentModel;

namespace Dratavo.InfoExtraction.ViewModel
{
    public class PublisherInfoViewModel
    {
        [DisplayName("Product Name")]
        public string ProductName { get; set; }

        [DisplayName("Binary Name")]
        public string BinaryName { get; set; }

        [DisplayName("Publisher")]
        public string Publisher { get; set; }
    }
}
