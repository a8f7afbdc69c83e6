using System;

namespace Dratavo.HelpDesk.Service.Reporter.Database.Interface
{

    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    [Flags]
    public enum ReporterDataColumns : long
    {
        All = -1,
        None = 0,
        ReporterId = 0x0000000000000001,
        FirstName = 0x0000000000000002,
        LastName = 0x0000000000000004,
        Email = 0x0000000000000008,
        PhoneNumber = 0x0000000000000010,
        MCUserName = 0x0000000000000020,
        MCLdapConnectionName = 0x0000000000000040,
        MCSid = 0x0000000000000080,
        MCDomain = 0x0000000000000100,
        MCKind = 0x0000000000000200
    }


    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public class ReporterData
    {
        public int ReporterId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string MCUserName { get; set; }

        public string MCLdapConnectionName { get; set; }

        public string MCSid { get; set; }

        public string MCDomain { get; set; }

        public string MCKind { get; set; }
    }
}
