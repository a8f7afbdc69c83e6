using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// End of the RepairDtd mode: Start uploads the installed Management Service's Device Type
    /// Definitions to its database again (Installer.GoAsync, RepairDtd case).
    /// </summary>
    public class RepairDtd : Final
    {
        private static RepairDtd instance;

        private RepairDtd()
        {
        }

        internal static new RepairDtd Instance
        {
            get
            {
                instance ??= new RepairDtd();
                // The upload is done for the installed Management Service only.
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install = true;
                return Reset(instance);
            }
        }

        protected override string FailedStatusText(InstallerStatus status, string setupMethod) =>
            status.EnumInstallationStatus == EnumInstallationStatus.DtdMigrationFailed ? Resources.Dtd_Migration_Failed : base.FailedStatusText(status, setupMethod);
    }
}
