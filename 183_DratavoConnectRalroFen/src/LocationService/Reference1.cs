namespace LocationService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="McInstallationData", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts")]
    public class McInstallationData : object {
        
        private string InstallationIdField;
        
        private int LcidField;
        
        private string RegistrationCodeField;
        
        private int LastActivationIdField;
        
        private string ProductVersionField;
        
        private string PreviousRegistrationCodeField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallationId {
            get {
                return this.InstallationIdField;
            }
            set {
                this.InstallationIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Lcid {
            get {
                return this.LcidField;
            }
            set {
                this.LcidField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationCode {
            get {
                return this.RegistrationCodeField;
            }
            set {
                this.RegistrationCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int LastActivationId {
            get {
                return this.LastActivationIdField;
            }
            set {
                this.LastActivationIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string ProductVersion {
            get {
                return this.ProductVersionField;
            }
            set {
                this.ProductVersionField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute(Order=5)]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="AccessRequestParameters", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.LocationService")]
    public class AccessRequestParameters : object {
        
        private string ClientIpField;
        
        private int HistoryCountField;
        
        private int LocateCountField;
        
        private int TrackCountField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientIp {
            get {
                return this.ClientIpField;
            }
            set {
                this.ClientIpField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int HistoryCount {
            get {
                return this.HistoryCountField;
            }
            set {
                this.HistoryCountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int LocateCount {
            get {
                return this.LocateCountField;
            }
            set {
                this.LocateCountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int TrackCount {
            get {
                return this.TrackCountField;
            }
            set {
                this.TrackCountField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegrationError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ErrorType))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AccessRequestParameters))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(McInstallationData))]
    public class ServerError : object {
        
        private object DataField;
        
        private string LogTextField;
        
        private string TextField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public object Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string LogText {
            get {
                return this.LogTextField;
            }
            set {
                this.LogTextField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="IntegrationError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.AndroidWork")]
    public class IntegrationError : object {
        
        private LocationService.ErrorType ErrorTypeField;
        
        private string MessageField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public LocationService.ErrorType ErrorType {
            get {
                return this.ErrorTypeField;
            }
            set {
                this.ErrorTypeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetKey", WrapperNamespace="http://dratavo.net/service/mcactivation/location", IsWrapped=true)]
    public class GetKeyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/location", Order=0)]
        public LocationService.McInstallationData dataMcInstallation;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/location", Order=1)]
        public LocationService.AccessRequestParameters requestParameters;
        
        public GetKeyRequest() {
        }
        
        public GetKeyRequest(LocationService.McInstallationData dataMcInstallation, LocationService.AccessRequestParameters requestParameters) {
            this.dataMcInstallation = dataMcInstallation;
            this.requestParameters = requestParameters;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetKeyResponse", WrapperNamespace="http://dratavo.net/service/mcactivation/location", IsWrapped=true)]
    public class GetKeyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/location", Order=0)]
        public string GetKeyResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/location", Order=1)]
        public string key;
        
        public GetKeyResponse() {
        }
        
        public GetKeyResponse(string GetKeyResult, string key) {
            this.GetKeyResult = GetKeyResult;
            this.key = key;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorType", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.AndroidWork")]
    public enum ErrorType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthenticationError = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OperationError = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dratavo.net/service/mcactivation/location", ConfigurationName="LocationService.ILocationService")]
    public interface ILocationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dratavo.net/service/mcactivation/location/ILocationService/GetKey", ReplyAction="http://dratavo.net/service/mcactivation/location/ILocationService/GetKeyResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LocationService.ServerError), Action="http://dratavo.net/service/mcactivation/location/ILocationService/GetKeyServerErrorFau" +
            "lt", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DraveNia")]
        System.Threading.Tasks.Task<LocationService.GetKeyResponse> GetKeyAsync(LocationService.GetKeyRequest request);
    }
}
