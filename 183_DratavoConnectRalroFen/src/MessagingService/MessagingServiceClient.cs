// The svcutil client half of the MessagingService reference (Reference1.cs holds its enums and contract):
// declared nowhere in the tree; written from ConnectSmsMessagingServiceClient and the service's own
// contract (066 Dratavo.TelnoNex.DraveNia.MessagingService: PublishMessages(MessageInputData, out PublishMessageResult[])).
namespace MessagingService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="McInstallationData", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts")]
    public class McInstallationData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallationId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationCode { get; set; }
        
        /// <summary>
        /// Order=4 puts this after the members without Order, which come first in alphabetical
        /// order: InstallationId, RegistrationCode, ProductVersion. Renaming a member changes its
        /// element name and can move its position, and the service must match both.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string ProductVersion { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="MessageInputData", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public class MessageInputData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public McInstallationData InstallationData { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceMessagePack Message { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceMessagePack", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public class DeviceMessagePack : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceIdentifier[] DeviceIdent { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceMessage Message { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ServiceType ServiceType { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceIdentifier", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public class DeviceIdentifier : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identifier { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceFamily Type { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceMessage", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public class DeviceMessage : object {
        
        /// <summary>
        /// Declared as object, so the serializer writes the runtime type with the value. It can do
        /// this only for primitive or known types and fails on any other type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Data { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public MessageType Type { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PublishMessageResult", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts.MessagingService")]
    public class PublishMessageResult : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DeviceIdentifier DeviceIdentifier { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ProblemType ErrorCode { get; set; }
        
        /// <summary>
        /// Order=2 puts this after DeviceIdentifier and ErrorCode, which are written first in
        /// alphabetical order.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string ErrorMessage { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServerError", Namespace="http://schemas.datacontract.org/2004/07/Dratavo.MobiControl.DratavoServicesCo" +
        "ntracts")]
    public class ServerError : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LogText { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckServiceState", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class CheckServiceStateRequest1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Dratavo.TelnoNex.DraveNia.Common.CheckServiceStateRequest request;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckServiceStateResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class CheckServiceStateResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Dratavo.TelnoNex.DraveNia.Common.CheckServiceStateResponse CheckServiceStateResult;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PublishMessages", WrapperNamespace="http://dratavo.net/service/mcactivation/messaging", IsWrapped=true)]
    public class PublishMessagesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/messaging", Order=0)]
        public MessagingService.MessageInputData data;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PublishMessagesResponse", WrapperNamespace="http://dratavo.net/service/mcactivation/messaging", IsWrapped=true)]
    public class PublishMessagesResponse {
        
        /// <summary>
        /// Body members are read in Order: the returned string first, then the per-device results
        /// that carry the operation's out array.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/messaging", Order=0)]
        public string PublishMessagesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://dratavo.net/service/mcactivation/messaging", Order=1)]
        public MessagingService.PublishMessageResult[] results;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class MessagingServiceClient : System.ServiceModel.ClientBase<MessagingService.IMessagingService>, MessagingService.IMessagingService {
        
        public MessagingServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(MessagingServiceClient.GetBindingForEndpoint(endpointConfiguration), MessagingServiceClient.GetEndpointAddress(endpointConfiguration)) {
            // The endpoint is named after the enum member, e.g.
            // "BasicHttpBinding_IMessagingService".
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public System.Threading.Tasks.Task<MessagingService.CheckServiceStateResponse1> CheckServiceStateAsync(MessagingService.CheckServiceStateRequest1 request) {
            return base.Channel.CheckServiceStateAsync(request);
        }
        
        public System.Threading.Tasks.Task<MessagingService.PublishMessagesResponse> PublishMessagesAsync(MessagingService.PublishMessagesRequest request) {
            return base.Channel.PublishMessagesAsync(request);
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IMessagingService)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                // With buffered transfer, which is the default, WCF requires MaxBufferSize to
                // equal MaxReceivedMessageSize. Both are int.MaxValue here, so change them
                // together.
                result.MaxBufferSize = int.MaxValue;
                // Max quotas lift the reader's limits on string length, array length and nesting
                // depth for replies.
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                // Cookies set by the service are sent back on later calls made through the same
                // client instance.
                result.AllowCookies = true;
                // Transport security requires an https address, which GetEndpointAddress supplies.
                // An http address would be rejected.
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            // Reached only for a value outside the enum, such as a cast integer.
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IMessagingService)) {
                return new System.ServiceModel.EndpointAddress("https://activation.example/McActivation/MessagingService.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        public enum EndpointConfiguration {
            
            BasicHttpBinding_IMessagingService,
        }
    }
}
