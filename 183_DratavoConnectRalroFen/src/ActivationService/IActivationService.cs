using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using Dratavo.TelnoNex.DraveNia;
using Dratavo.TelnoNex.DraveNia.ActivationService;

namespace Dratavo.Connect.RalroFen.ActivationService {
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="McInstallationData", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia")]
    public class McInstallationData {
        
        private string InstallationIdField;
        
        private int LcidField;
        
        private string RegistrationCodeField;
        
        private int LastActivationIdField;
        
        private string ProductVersionField;
        
        private string PreviousRegistrationCodeField;
        
        [DataMemberAttribute()]
        public string InstallationId {
            get {
                return this.InstallationIdField;
            }
            set {
                this.InstallationIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int Lcid {
            get {
                return this.LcidField;
            }
            set {
                this.LcidField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
        
        [DataMemberAttribute(Order=3)]
        public int LastActivationId {
            get {
                return this.LastActivationIdField;
            }
            set {
                this.LastActivationIdField = value;
            }
        }
        
        [DataMemberAttribute(Order=4)]
        public string ProductVersion {
            get {
                return this.ProductVersionField;
            }
            set {
                this.ProductVersionField = value;
            }
        }
        
        [DataMemberAttribute(Order=5)]
        public string PreviousRegistrationCode {
            get {
                return this.PreviousRegistrationCodeField;
            }
            set {
                this.PreviousRegistrationCodeField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="License", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia.Activ" +
        "ationService")]
    public class License {
        
        private int ActivationIdField;
        
        private int AndroidDeviceLicensesField;
        
        private int BlackBerryDeviceLicensesField;

        private int ChromeDeviceLicensesField;

        private System.Nullable<System.DateTime> DecommissionDateField;

        private System.DateTime DeliveryDateField;

        private int DesktopDeviceLicensesField;

        private int DeviceLicensesField;

        private int HubScannerDeviceLicensesField;

        private System.Guid InstallationIdField;

        private int IosDeviceLicensesField;

        private bool IsSubscriptionField;

        private bool IsTrialField;

        private int LanguageCodeField;
        
        private int MaxProductVersionField;
        
        private int PremiumDeviceLicensesField;
        
        private int PrinterDeviceLicensesField;
        
        private int ProductIdField;
        
        private string RegistrationCodeField;
        
        private string RtlsTenantIdField;
        
        private string SFAssetReferenceIdField;
        
        private LicenseKey SamsungBckLicenseKeyField;
        
        private LicenseKey SamsungElmKnoxLicenseKeyField;
        
        private LicenseKey SamsungElmLicenseKeyField;
        
        private LicenseKey SamsungKpeLicenseKeyField;
        
        private int ScannerDeviceLicensesField;
        
        private int ServerLicensesField;
        
        private System.DateTime ServiceExpDateField;
        
        private string SignatureField;
        
        private int SupportTypeField;
        
        private int UniqueIdField;
        
        private LicenseKey WebRootAntivirusLicenseKeyField;
        
        private LicenseKey WebRootWebFilterLicenseKeyField;
        
        private int WindowsPhoneDeviceLicensesField;
        
        private System.Nullable<int> MaxDevicesPerUserLicenseField;
        
        private System.Nullable<int> UserLicensesField;

        private int LinuxDeviceLicensesField;

        [DataMemberAttribute()]
        public int ActivationId {
            get {
                return this.ActivationIdField;
            }
            set {
                this.ActivationIdField = value;
            }
        }

        [DataMemberAttribute()]
        public int AndroidDeviceLicenses {
            get {
                return this.AndroidDeviceLicensesField;
            }
            set {
                this.AndroidDeviceLicensesField = value;
            }
        }

        [DataMemberAttribute()]
        public int BlackBerryDeviceLicenses {
            get {
                return this.BlackBerryDeviceLicensesField;
            }
            set {
                this.BlackBerryDeviceLicensesField = value;
            }
        }

        [DataMemberAttribute()]
        public int ChromeDeviceLicenses {
            get {
                return this.ChromeDeviceLicensesField;
            }
            set {
                this.ChromeDeviceLicensesField = value;
            }
        }

        [DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<System.DateTime> DecommissionDate {
            get {
                return this.DecommissionDateField;
            }
            set {
                this.DecommissionDateField = value;
            }
        }

        [DataMemberAttribute()]
        public System.DateTime DeliveryDate {
            get {
                return this.DeliveryDateField;
            }
            set {
                this.DeliveryDateField = value;
            }
        }

        [DataMemberAttribute()]
        public int DesktopDeviceLicenses {
            get {
                return this.DesktopDeviceLicensesField;
            }
            set {
                this.DesktopDeviceLicensesField = value;
            }
        }

        [DataMemberAttribute()]
        public int DeviceLicenses {
            get {
                return this.DeviceLicensesField;
            }
            set {
                this.DeviceLicensesField = value;
            }
        }

        [DataMemberAttribute()]
        public int HubScannerDeviceLicenses {
            get {
                return this.HubScannerDeviceLicensesField;
            }
            set {
                this.HubScannerDeviceLicensesField = value;
            }
        }

        [DataMemberAttribute()]
        public System.Guid InstallationId {
            get {
                return this.InstallationIdField;
            }
            set {
                this.InstallationIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int IosDeviceLicenses {
            get {
                return this.IosDeviceLicensesField;
            }
            set {
                this.IosDeviceLicensesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsSubscription {
            get {
                return this.IsSubscriptionField;
            }
            set {
                this.IsSubscriptionField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsTrial {
            get {
                return this.IsTrialField;
            }
            set {
                this.IsTrialField = value;
            }
        }

        [DataMemberAttribute()]
        public int LanguageCode {
            get {
                return this.LanguageCodeField;
            }
            set {
                this.LanguageCodeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int MaxProductVersion {
            get {
                return this.MaxProductVersionField;
            }
            set {
                this.MaxProductVersionField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int PremiumDeviceLicenses {
            get {
                return this.PremiumDeviceLicensesField;
            }
            set {
                this.PremiumDeviceLicensesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int PrinterDeviceLicenses {
            get {
                return this.PrinterDeviceLicensesField;
            }
            set {
                this.PrinterDeviceLicensesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public string RtlsTenantId {
            get {
                return this.RtlsTenantIdField;
            }
            set {
                this.RtlsTenantIdField = value;
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public string SFAssetReferenceId {
            get {
                return this.SFAssetReferenceIdField;
            }
            set {
                this.SFAssetReferenceIdField = value;
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public LicenseKey SamsungBckLicenseKey {
            get {
                return this.SamsungBckLicenseKeyField;
            }
            set {
                this.SamsungBckLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute()]
        public LicenseKey SamsungElmKnoxLicenseKey {
            get {
                return this.SamsungElmKnoxLicenseKeyField;
            }
            set {
                this.SamsungElmKnoxLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute()]
        public LicenseKey SamsungElmLicenseKey {
            get {
                return this.SamsungElmLicenseKeyField;
            }
            set {
                this.SamsungElmLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute(EmitDefaultValue=false)]
        public LicenseKey SamsungKpeLicenseKey {
            get {
                return this.SamsungKpeLicenseKeyField;
            }
            set {
                this.SamsungKpeLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int ScannerDeviceLicenses {
            get {
                return this.ScannerDeviceLicensesField;
            }
            set {
                this.ScannerDeviceLicensesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int ServerLicenses {
            get {
                return this.ServerLicensesField;
            }
            set {
                this.ServerLicensesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.DateTime ServiceExpDate {
            get {
                return this.ServiceExpDateField;
            }
            set {
                this.ServiceExpDateField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Signature {
            get {
                return this.SignatureField;
            }
            set {
                this.SignatureField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int SupportType {
            get {
                return this.SupportTypeField;
            }
            set {
                this.SupportTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int UniqueId {
            get {
                return this.UniqueIdField;
            }
            set {
                this.UniqueIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public LicenseKey WebRootAntivirusLicenseKey {
            get {
                return this.WebRootAntivirusLicenseKeyField;
            }
            set {
                this.WebRootAntivirusLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute()]
        public LicenseKey WebRootWebFilterLicenseKey {
            get {
                return this.WebRootWebFilterLicenseKeyField;
            }
            set {
                this.WebRootWebFilterLicenseKeyField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int WindowsPhoneDeviceLicenses {
            get {
                return this.WindowsPhoneDeviceLicensesField;
            }
            set {
                this.WindowsPhoneDeviceLicensesField = value;
            }
        }
        
        [DataMemberAttribute(Order=34)]
        public System.Nullable<int> MaxDevicesPerUserLicense {
            get {
                return this.MaxDevicesPerUserLicenseField;
            }
            set {
                this.MaxDevicesPerUserLicenseField = value;
            }
        }
        
        [DataMemberAttribute(Order=35)]
        public System.Nullable<int> UserLicenses {
            get {
                return this.UserLicensesField;
            }
            set {
                this.UserLicensesField = value;
            }
        }

        [DataMemberAttribute(Order=36)]
        public int LinuxDeviceLicenses {
            get {
                return this.LinuxDeviceLicensesField;
            }
            set {
                this.LinuxDeviceLicensesField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="LicenseKey", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia.Activ" +
        "ationService")]
    public class LicenseKey {
        
        private System.Guid IdentifierField;
        
        private string KeyField;
        
        [DataMemberAttribute()]
        public System.Guid Identifier {
            get {
                return this.IdentifierField;
            }
            set {
                this.IdentifierField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [KnownTypeAttribute(typeof(IntegrationError))]
    [KnownTypeAttribute(typeof(ErrorType))]
    [KnownTypeAttribute(typeof(License))]
    [KnownTypeAttribute(typeof(LicenseKey))]
    [KnownTypeAttribute(typeof(Check4UpdateInfo))]
    [KnownTypeAttribute(typeof(LicenseKeyFailureInfo))]
    [KnownTypeAttribute(typeof(LicenseKeyType))]
    [KnownTypeAttribute(typeof(LicenseInfo))]
    [KnownTypeAttribute(typeof(LicenseCheckResult))]
    [KnownTypeAttribute(typeof(LicenseState))]
    [KnownTypeAttribute(typeof(McInstallationData))]
    [KnownTypeAttribute(typeof(SignedData))]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCon" +
        "tracts")]
    public class ServerError {

        private object DataField;
        
        private string LogTextField;
        
        private string TextField;

        [DataMemberAttribute()]
        public object Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string LogText {
            get {
                return this.LogTextField;
            }
            set {
                this.LogTextField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
    }

    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="IntegrationError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia.And" +
        "roidWork")]
    public class IntegrationError {
        
        private ErrorType ErrorTypeField;
        
        private string MessageField;
        
        [DataMemberAttribute()]
        public ErrorType ErrorType {
            get {
                return this.ErrorTypeField;
            }
            set {
                this.ErrorTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
    }
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Name="Check4UpdateInfo", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia.Activ" +
        "ationService")]
    public class Check4UpdateInfo {
        
        private bool HasUpdatedLicenseField;
        
        private System.DateTime NextCheck4UpdateTimeField;
        
        private string SignatureField;

        [DataMemberAttribute()]
        public bool HasUpdatedLicense {
            get {
                return this.HasUpdatedLicenseField;
            }
            set {
                this.HasUpdatedLicenseField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.DateTime NextCheck4UpdateTime {
            get {
                return this.NextCheck4UpdateTimeField;
            }
            set {
                this.NextCheck4UpdateTimeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Signature {
            get {
                return this.SignatureField;
            }
            set {
                this.SignatureField = value;
            }
        }
    }
}
