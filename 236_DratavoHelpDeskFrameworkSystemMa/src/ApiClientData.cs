using System.CodeDom.Compiler;

namespace Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface
{
    /// <summary />
    [GeneratedCode("NG Code Generator", "1.0")]
    public class ApiClientData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public int? CreationUserId { get; set; }
        public string RedirectUri { get; set; }
    }
}
