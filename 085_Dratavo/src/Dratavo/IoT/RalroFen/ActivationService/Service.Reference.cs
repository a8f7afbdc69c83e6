namespace Dratavo.IoT.RalroFen.ActivationService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="McInstallationData", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServic" +
        "esContracts")]
    public class McInstallationData {
        
        private string InstallationIdField;
        
        private int LcidField;
        
        private string RegistrationCodeField;
        
        private int LastActivationIdField;
        
        private string ProductVersionField;
        
        private string PreviousRegistrationCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallationId {
            get {
                return this.InstallationIdField;
            }
            set {
                this.InstallationIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Lcid {
            get {
                return this.LcidField;
            }
            set {
                this.LcidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int LastActivationId {
            get {
                return this.LastActivationIdField;
            }
            set {
                this.LastActivationIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string ProductVersion {
            get {
                return this.ProductVersionField;
            }
            set {
                this.ProductVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string PreviousRegistrationCode {
            get {
                return this.PreviousRegistrationCodeField;
            }
            set {
                this.PreviousRegistrationCodeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="License", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesContrac" +
        "ts.ActivationService")]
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
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ActivationId {
            get {
                return this.ActivationIdField;
            }
            set {
                this.ActivationIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AndroidDeviceLicenses {
            get {
                return this.AndroidDeviceLicensesField;
            }
            set {
                this.AndroidDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int BlackBerryDeviceLicenses {
            get {
                return this.BlackBerryDeviceLicensesField;
            }
            set {
                this.BlackBerryDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ChromeDeviceLicenses {
            get {
                return this.ChromeDeviceLicensesField;
            }
            set {
                this.ChromeDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public System.Nullable<System.DateTime> DecommissionDate {
            get {
                return this.DecommissionDateField;
            }
            set {
                this.DecommissionDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DeliveryDate {
            get {
                return this.DeliveryDateField;
            }
            set {
                this.DeliveryDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DesktopDeviceLicenses {
            get {
                return this.DesktopDeviceLicensesField;
            }
            set {
                this.DesktopDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int DeviceLicenses {
            get {
                return this.DeviceLicensesField;
            }
            set {
                this.DeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HubScannerDeviceLicenses {
            get {
                return this.HubScannerDeviceLicensesField;
            }
            set {
                this.HubScannerDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid InstallationId {
            get {
                return this.InstallationIdField;
            }
            set {
                this.InstallationIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int IosDeviceLicenses {
            get {
                return this.IosDeviceLicensesField;
            }
            set {
                this.IosDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSubscription {
            get {
                return this.IsSubscriptionField;
            }
            set {
                this.IsSubscriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTrial {
            get {
                return this.IsTrialField;
            }
            set {
                this.IsTrialField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int LanguageCode {
            get {
                return this.LanguageCodeField;
            }
            set {
                this.LanguageCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MaxProductVersion {
            get {
                return this.MaxProductVersionField;
            }
            set {
                this.MaxProductVersionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PremiumDeviceLicenses {
            get {
                return this.PremiumDeviceLicensesField;
            }
            set {
                this.PremiumDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PrinterDeviceLicenses {
            get {
                return this.PrinterDeviceLicensesField;
            }
            set {
                this.PrinterDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ProductId {
            get {
                return this.ProductIdField;
            }
            set {
                this.ProductIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string RtlsTenantId {
            get {
                return this.RtlsTenantIdField;
            }
            set {
                this.RtlsTenantIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string SFAssetReferenceId {
            get {
                return this.SFAssetReferenceIdField;
            }
            set {
                this.SFAssetReferenceIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public LicenseKey SamsungBckLicenseKey {
            get {
                return this.SamsungBckLicenseKeyField;
            }
            set {
                this.SamsungBckLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKey SamsungElmKnoxLicenseKey {
            get {
                return this.SamsungElmKnoxLicenseKeyField;
            }
            set {
                this.SamsungElmKnoxLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKey SamsungElmLicenseKey {
            get {
                return this.SamsungElmLicenseKeyField;
            }
            set {
                this.SamsungElmLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public LicenseKey SamsungKpeLicenseKey {
            get {
                return this.SamsungKpeLicenseKeyField;
            }
            set {
                this.SamsungKpeLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScannerDeviceLicenses {
            get {
                return this.ScannerDeviceLicensesField;
            }
            set {
                this.ScannerDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ServerLicenses {
            get {
                return this.ServerLicensesField;
            }
            set {
                this.ServerLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ServiceExpDate {
            get {
                return this.ServiceExpDateField;
            }
            set {
                this.ServiceExpDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Signature {
            get {
                return this.SignatureField;
            }
            set {
                this.SignatureField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int SupportType {
            get {
                return this.SupportTypeField;
            }
            set {
                this.SupportTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int UniqueId {
            get {
                return this.UniqueIdField;
            }
            set {
                this.UniqueIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKey WebRootAntivirusLicenseKey {
            get {
                return this.WebRootAntivirusLicenseKeyField;
            }
            set {
                this.WebRootAntivirusLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKey WebRootWebFilterLicenseKey {
            get {
                return this.WebRootWebFilterLicenseKeyField;
            }
            set {
                this.WebRootWebFilterLicenseKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int WindowsPhoneDeviceLicenses {
            get {
                return this.WindowsPhoneDeviceLicensesField;
            }
            set {
                this.WindowsPhoneDeviceLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=34)]
        public System.Nullable<int> MaxDevicesPerUserLicense {
            get {
                return this.MaxDevicesPerUserLicenseField;
            }
            set {
                this.MaxDevicesPerUserLicenseField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=35)]
        public System.Nullable<int> UserLicenses {
            get {
                return this.UserLicensesField;
            }
            set {
                this.UserLicensesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=36)]
        public int LinuxDeviceLicenses {
            get {
                return this.LinuxDeviceLicensesField;
            }
            set {
                this.LinuxDeviceLicensesField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseKey", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServi" +
        "cesContracts.ActivationService")]
    public class LicenseKey {
        
        private System.Guid IdentifierField;
        
        private string KeyField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Identifier {
            get {
                return this.IdentifierField;
            }
            set {
                this.IdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Key {
            get {
                return this.KeyField;
            }
            set {
                this.KeyField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.Sot" +
        "iServicesContracts")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(License))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseKey))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Check4UpdateInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseKeyFailureInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseKeyType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseCheckResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseState))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(McInstallationData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SignedData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegrationError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ErrorType))]
    public class ServerError {
        
        private object DataField;
        
        private string LogTextField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LogText {
            get {
                return this.LogTextField;
            }
            set {
                this.LogTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text {
            get {
                return this.TextField;
            }
            set {
                this.TextField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="IntegrationError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.Sot" +
        "iServicesContracts.AndroidWork")]
    public class IntegrationError {
        
        private ErrorType ErrorTypeField;
        
        private string MessageField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ErrorType ErrorType {
            get {
                return this.ErrorTypeField;
            }
            set {
                this.ErrorTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Check4UpdateInfo", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl" +
        ".DraveNia.ActivationService")]
    public class Check4UpdateInfo {
        
        private bool HasUpdatedLicenseField;
        
        private System.DateTime NextCheck4UpdateTimeField;
        
        private string SignatureField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool HasUpdatedLicense {
            get {
                return this.HasUpdatedLicenseField;
            }
            set {
                this.HasUpdatedLicenseField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime NextCheck4UpdateTime {
            get {
                return this.NextCheck4UpdateTimeField;
            }
            set {
                this.NextCheck4UpdateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Signature {
            get {
                return this.SignatureField;
            }
            set {
                this.SignatureField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseKeyFailureInfo", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia.ActivationService")]
    public class LicenseKeyFailureInfo {
        
        private string DeviceIdField;
        
        private string ErrorDescriptorField;
        
        private System.Guid KeyIdentifierField;
        
        private LicenseKeyType KeyTypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceId {
            get {
                return this.DeviceIdField;
            }
            set {
                this.DeviceIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorDescriptor {
            get {
                return this.ErrorDescriptorField;
            }
            set {
                this.ErrorDescriptorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid KeyIdentifier {
            get {
                return this.KeyIdentifierField;
            }
            set {
                this.KeyIdentifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseKeyType KeyType {
            get {
                return this.KeyTypeField;
            }
            set {
                this.KeyTypeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.Sot" +
        "iServicesContracts.ActivationService")]
    public class LicenseInfo {
        
        private string RegistrationCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
    }
}
