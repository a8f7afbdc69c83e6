namespace Dratavo.HelpDesk.Service.Account.Database.Interface {
    /// <summary>
    /// ClientsData contains the data structure of database table [Clients].
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class ClientsData {
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Mandatory value.
        /// </summary>
        public string DomainName { get; set; }
        
        /// <summary>
        /// Mandatory value.
        /// </summary>
        public string GrantType { get; set; }
    }
}
