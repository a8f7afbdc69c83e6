/*
 * Enumerations for Android Work app data: product price type, installation status, install or
 * uninstall action and store layout.
 */
using System.Runtime.Serialization;

namespace Dratavo.TelnoNex.DraveNia.AndroidWork
{
    /// <summary>
    /// Members marked EnumMember are serialized by name, so renaming one changes the value sent on
    /// the wire.
    /// </summary>
    [DataContract]
    public enum ProductPriceType
    {
        [EnumMember]
        Unknown,

        [EnumMember]
        Free,

        [EnumMember]
        FreeWithInAppPurchase,

        [EnumMember]
        Paid,
    }

    public enum InstallationStatus
    {
        Installed,

        Uninstalled,
    }

    public enum InstallUninstallAction
    {
        Install,

        Uninstall,
    }

    [DataContract]
    public enum StoreLayoutType
    {
        [EnumMember]
        Basic,

        [EnumMember]
        Custom,
    }
}
