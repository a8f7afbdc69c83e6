using System;
using System.CodeDom.Compiler;

namespace Dratavo.HelpDesk.Service.Activity.Database.Interface
{

    [GeneratedCode("NG Code Generator", "1.0")]
    public class ActivityEmailAddressData
    {

        public int ActivityEmailAddressId { get; set; } public int ActivityId { get; set; } public int? RecipientId { get; set; } public String EmailAddress { get; set; } public String Role { get; set; } public String RecipientType { get; set; }

        public ActivityEmailAddressData()
        {
            Role = string.Empty;
        }
    }
}
