using System.ComponentModel.DataAnnotations;

namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// A setting of the service, stored as a key and a string value (JSON for nested settings).
    /// </summary>
    public class ApplicationConfig
    {
        [Key]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
