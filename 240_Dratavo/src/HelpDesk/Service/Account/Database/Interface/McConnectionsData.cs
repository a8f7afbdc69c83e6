namespace Dratavo.HelpDesk.Service.Account.Database.Interface {
    /// <summary>
    /// McConnectionsData contains the data structure of database table [McConnections].
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class McConnectionsData {
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string ConnectionName { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string AccessUrl { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string ClientId { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string ClientSecret { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string GrantType { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string Issuer { get; set; }
        
        /// <summary>
        /// Optional value.
        /// </summary>
        public string Aliases { get; set; }
    }
}
