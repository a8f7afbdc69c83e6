namespace Dratavo.HelpDesk.Service.Account.Database.Interface
{
    using System;

    /// <summary>
    /// The columns of the Clients table.
    /// </summary>
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public enum ClientsDataColumns : long
    {
        All = -1L,
        None = 0L,
        Id = 1L,
        DomainName = 2L,
        GrantType = 4L,
    }
}
