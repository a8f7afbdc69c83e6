namespace MessagingService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceFamily", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts")]
    public enum DeviceFamily : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invalid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WindowsCE = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        iOS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Android = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WindowsDesktop = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AndroidSamsung = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scanner = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WindowsPhone = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Blackberry = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Printer = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WindowsRuntime = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Linux = 12,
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
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dratavo.net/service/mcactivation/messaging", ConfigurationName="MessagingService.IMessagingService")]
    public interface IMessagingService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IStateCheckable/CheckServiceState", ReplyAction="http://tempuri.org/IStateCheckable/CheckServiceStateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MessagingService.ServerError), Action="http://tempuri.org/IStateCheckable/CheckServiceStateServerErrorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<MessagingService.CheckServiceStateResponse1> CheckServiceStateAsync(MessagingService.CheckServiceStateRequest1 request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dratavo.net/service/mcactivation/messaging/IMessagingService/PublishMessages", ReplyAction="http://dratavo.net/service/mcactivation/messaging/IMessagingService/PublishMessagesRes" +
            "ponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MessagingService.ServerError), Action="http://dratavo.net/service/mcactivation/messaging/IMessagingService/PublishMessagesS" +
            "erverErrorFault", Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
            "ntracts")]
        System.Threading.Tasks.Task<MessagingService.PublishMessagesResponse> PublishMessagesAsync(MessagingService.PublishMessagesRequest request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MessageType", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public enum MessageType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Text = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Wakeup = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Background = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ProblemType", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public enum ProblemType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invalid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PlatformNotSupported = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsDisabled = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2DmAuthFailed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2DmGoogleServiceIsUnavailable = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2DmWrongRegistrationId = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmsServiceNotAvailable = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Other = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SmsAuthFailed = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongData = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2DmOther = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsNotAvailable = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2DmGoogleNewTokenAuth = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RetryLater = 14,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceType", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public enum ServiceType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        C2Dm = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sms = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Apns = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsProd = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsTest = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Gcm = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsProdEnterprise = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsTestEnterprise = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsTestDevelopment = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mpns = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsProdMac = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ApnsTestMac = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fcm = 12,
    }
}
