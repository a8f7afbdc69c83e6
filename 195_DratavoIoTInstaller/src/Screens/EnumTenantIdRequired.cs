/*
 * Declares three named values; UNKNOWN is the zero value, so an unassigned field of this type
 * holds it.
 */
using System.Windows.Forms;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Settings;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Forwarder;

namespace Dratavo.IoT.Installer.Screens
{
    internal enum EnumTenantIdRequired
    {
        UNKNOWN,
        REQUIRED,
        NOTREQUIRED
    }
}
