namespace Dratavo.Connect.FileStoreService.DataAccess.Models
{
    /// <summary>
    /// A data encryption key by name (the service reads "FS_DEK"); Value is the key secured with the
    /// component's encryption certificate, base64.
    /// </summary>
    public class DataEncryptionKey
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
