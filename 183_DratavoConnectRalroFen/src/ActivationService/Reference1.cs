namespace Dratavo.Connect.RalroFen.ActivationService {
    using System.Runtime.Serialization;
    using System;
    
    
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
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="Dratavo.Connect.RalroFen.ActivationService.IActivationService")]
    public interface IActivationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/GetLicense", ReplyAction="http://tempuri.org/IActivationService/GetLicenseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/GetLicenseServerErrorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.License> GetLicenseAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/CheckForLicenseUpdate", ReplyAction="http://tempuri.org/IActivationService/CheckForLicenseUpdateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/CheckForLicenseUpdateServerErrorFault" +
            "", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.Check4UpdateInfo> CheckForLicenseUpdateAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/ReportLicenseKeyFailure", ReplyAction="http://tempuri.org/IActivationService/ReportLicenseKeyFailureResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/ReportLicenseKeyFailureServerEr" +
            "rorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.Connect.RalroFen.ActivationService.License> ReportLicenseKeyFailureAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData, Dratavo.TelnoNex.DraveNia.ActivationService.LicenseKeyFailureInfo failureInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/ReportLicenseKeyIssue", ReplyAction="http://tempuri.org/IActivationService/ReportLicenseKeyIssueResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/ReportLicenseKeyIssueServer" +
            "ErrorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> ReportLicenseKeyIssueAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData, Dratavo.TelnoNex.DraveNia.ActivationService.LicenseKeyFailureInfo failureInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/GetLicenseData", ReplyAction="http://tempuri.org/IActivationService/GetLicenseDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/GetLicenseDataServerEr" +
            "rorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> GetLicenseDataAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/CheckForLicenseUpdateData", ReplyAction="http://tempuri.org/IActivationService/CheckForLicenseUpdateDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.Connect.RalroFen.ActivationService.ServerError), Action="http://tempuri.org/IActivationService/CheckForLicenseUpdateData" +
            "ServerErrorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.SignedData> CheckForLicenseUpdateDataAsync(Dratavo.Connect.RalroFen.ActivationService.McInstallationData installationData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IActivationService/CheckLicense", ReplyAction="http://tempuri.org/IActivationService/CheckLicenseResponse")]
        System.Threading.Tasks.Task<Dratavo.TelnoNex.DraveNia.ActivationService.LicenseCheckResult> CheckLicenseAsync(Dratavo.TelnoNex.DraveNia.ActivationService.LicenseInfo licenseInfo);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseKeyType", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.ActivationService")]
    public enum LicenseKeyType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SamsungElm = 0,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseState", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.ActivationService")]
    public enum LicenseState : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Valid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Blocked = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Expired = 2,
    }
}
