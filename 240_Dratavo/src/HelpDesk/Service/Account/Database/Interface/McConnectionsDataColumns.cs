namespace Dratavo.HelpDesk.Service.Account.Database.Interface
{
    using System;

    /// <summary>
    /// The columns of the McConnections table.
    /// </summary>
    [Flags]
    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public enum McConnectionsDataColumns : long
    {
        All = -1L,
        None = 0L,
        Id = 1L,
        ConnectionName = 2L,
        AccessUrl = 4L,
        ClientId = 8L,
        ClientSecret = 16L,
        GrantType = 32L,
        Issuer = 64L,
        Aliases = 128L,
    }
}
