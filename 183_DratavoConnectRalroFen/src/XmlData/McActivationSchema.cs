namespace Dratavo.CMCore.CMCoreDAL.XmlData.Version1 {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class MCActivation {
        
        private MCActivationLicenseAttributes licenseAttributesField;
        
        private MCActivationCheck4Update check4UpdateField;
        
        private MCActivationError errorField;
        
        private string signatureField;
        
        private uint schemaVersionField;
        
        private bool schemaVersionFieldSpecified;
        
        public MCActivation() {
            this.signatureField = "1";
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MCActivationLicenseAttributes LicenseAttributes {
            get {
                return this.licenseAttributesField;
            }
            set {
                this.licenseAttributesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MCActivationCheck4Update Check4Update {
            get {
                return this.check4UpdateField;
            }
            set {
                this.check4UpdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public MCActivationError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Signature {
            get {
                return this.signatureField;
            }
            set {
                this.signatureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint SchemaVersion {
            get {
                return this.schemaVersionField;
            }
            set {
                this.schemaVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SchemaVersionSpecified {
            get {
                return this.schemaVersionFieldSpecified;
            }
            set {
                this.schemaVersionFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MCActivationLicenseAttributes {
        
        private uint activationIdField;
        
        private string registrationCodeField;
        
        private string installationIdField;
        
        private string uniqueIdField;

        private uint deviceLicensesField;

        private uint premiumDeviceLicensesField;

        private uint desktopDeviceLicensesField;
        
        private uint iOSDeviceLicensesField;
        
        private uint androidDeviceLicensesField;
        
        private uint blackBerryDeviceLicensesField;

        private uint printerDeviceLicensesField;

        private uint scannerDeviceLicensesField;

        private uint hubScannerDeviceLicensesField;
        
        private ushort serverLicensesField;
        
        private System.DateTime serviceExpDateField;
        
        private System.DateTime deliveryDateField;
        
        private bool isTrialField;
        
        private bool isSubscriptionField;
        
        private string productIdField;
        
        private string maxProductVersionField;
        
        private string languageCodeField;
        
        private System.DateTime decommissionDateField;
        
        private bool decommissionDateFieldSpecified;

        private uint windowsPhoneDeviceLicensesField;

        private ProductLicenseKey antivirusLicenseKey;

        private ProductLicenseKey webfilterLicenseKey;

        private ProductLicenseKey samsungElmLicenseKey;

        private ProductLicenseKey samsungElmKnoxLicenseKey;

        private int? userLicenses;

        private int? maxDevicesPerUserLicense;

        private string clearReportsLicense;

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint ActivationId {
            get {
                return this.activationIdField;
            }
            set {
                this.activationIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string RegistrationCode {
            get {
                return this.registrationCodeField;
            }
            set {
                this.registrationCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string InstallationId {
            get {
                return this.installationIdField;
            }
            set {
                this.installationIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string UniqueId {
            get {
                return this.uniqueIdField;
            }
            set {
                this.uniqueIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint DeviceLicenses {
            get {
                return this.deviceLicensesField;
            }
            set {
                this.deviceLicensesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint PremiumDeviceLicenses {
            get {
                return this.premiumDeviceLicensesField;
            }
            set {
                this.premiumDeviceLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint DesktopDeviceLicenses {
            get {
                return this.desktopDeviceLicensesField;
            }
            set {
                this.desktopDeviceLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint iOSDeviceLicenses {
            get {
                return this.iOSDeviceLicensesField;
            }
            set {
                this.iOSDeviceLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint AndroidDeviceLicenses {
            get {
                return this.androidDeviceLicensesField;
            }
            set {
                this.androidDeviceLicensesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint BlackBerryDeviceLicenses {
            get {
                return this.blackBerryDeviceLicensesField;
            }
            set {
                this.blackBerryDeviceLicensesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint PrinterDeviceLicenses {
            get {
                return this.printerDeviceLicensesField;
            }
            set {
                this.printerDeviceLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint ScannerDeviceLicenses {
            get {
                return this.scannerDeviceLicensesField;
            }
            set {
                this.scannerDeviceLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint HubScannerDeviceLicenses {
            get {
                return this.hubScannerDeviceLicensesField;
            }
            set {
                this.hubScannerDeviceLicensesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ushort ServerLicenses {
            get {
                return this.serverLicensesField;
            }
            set {
                this.serverLicensesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime ServiceExpDate {
            get {
                return this.serviceExpDateField;
            }
            set {
                this.serviceExpDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime DeliveryDate {
            get {
                return this.deliveryDateField;
            }
            set {
                this.deliveryDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool IsTrial {
            get {
                return this.isTrialField;
            }
            set {
                this.isTrialField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool IsSubscription {
            get {
                return this.isSubscriptionField;
            }
            set {
                this.isSubscriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string ProductId {
            get {
                return this.productIdField;
            }
            set {
                this.productIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string MaxProductVersion {
            get {
                return this.maxProductVersionField;
            }
            set {
                this.maxProductVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
        public string LanguageCode {
            get {
                return this.languageCodeField;
            }
            set {
                this.languageCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="date")]
        public System.DateTime DecommissionDate {
            get {
                return this.decommissionDateField;
            }
            set {
                this.decommissionDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DecommissionDateSpecified {
            get {
                return this.decommissionDateFieldSpecified;
            }
            set {
                this.decommissionDateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public uint WindowsPhoneDeviceLicenses {
            get {
                return this.windowsPhoneDeviceLicensesField;
            }
            set {
                this.windowsPhoneDeviceLicensesField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ProductLicenseKey WebRootAntivirusLicenseKey {
            get {
                return this.antivirusLicenseKey;
            }
            set {
                this.antivirusLicenseKey = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ProductLicenseKey WebRootWebFilterLicenseKey {
            get {
                return this.webfilterLicenseKey;
            }
            set {
                this.webfilterLicenseKey = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ProductLicenseKey SamsungElmLicenseKey {
            get {
                return this.samsungElmLicenseKey;
            }
            set {
                this.samsungElmLicenseKey = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ProductLicenseKey SamsungElmKnoxLicenseKey {
            get {
                return this.samsungElmKnoxLicenseKey;
            }
            set {
                this.samsungElmKnoxLicenseKey = value;
            }
        }
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int? UserLicenses {
            get {
                return this.userLicenses;
            }
            set {
                this.userLicenses = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int? MaxDevicesPerUserLicense {
            get {
                return this.maxDevicesPerUserLicense;
            }
            set {
                this.maxDevicesPerUserLicense = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ClearReportsLicense {
            get {
                return this.clearReportsLicense;
            }
            set {
                this.clearReportsLicense = value;
            }
        }
        /// <summary>
        /// Determines whether the UserLicenses property should be serialized (only if it has a value).
        /// </summary>
        public bool ShouldSerializeUserLicenses()
        {
            return this.userLicenses != null;
        }
        /// <summary>
        /// Determines whether the MaxDevicesPerUserLicense property should be serialized (only if it has a value).
        /// </summary>
        public bool ShouldSerializeMaxDevicesPerUserLicense()
        {
            return this.maxDevicesPerUserLicense != null;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MCActivationCheck4Update {
        
        private bool renewLicenseField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool RenewLicense {
            get {
                return this.renewLicenseField;
            }
            set {
                this.renewLicenseField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MCActivationError {
        
        private string textField;
        
        private string logTextField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string LogText {
            get {
                return this.logTextField;
            }
            set {
                this.logTextField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    public class ProductLicenseKey
    {
        public string Key { get; set; }
        public System.Guid Identifier { get; set; }
    }
}
