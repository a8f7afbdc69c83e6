using System;
using System.CodeDom.Compiler;

namespace Dratavo.HelpDesk.Framework.SystemManagement.Database.Interface
{
    /// <summary />
    [Flags]
    [GeneratedCode("NG Code Generator", "1.0")]
    public enum ApiClientDataColumns : long
    {
        All = ~0,

        None = 0,

        Id = 1 << 0,

        Name = 1 << 1,

        ClientId = 1 << 2,

        ClientSecret = 1 << 3,

        CreationUserId = 1 << 4,

        RedirectUri = 1 << 5,
    }

}
