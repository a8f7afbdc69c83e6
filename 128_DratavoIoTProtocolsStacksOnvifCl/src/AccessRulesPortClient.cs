using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    public class AccessRulesPortClient : ClientBase<AccessRulesPort>, AccessRulesPort
    {
        public AccessRulesPortClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public System.Threading.Tasks.Task<ServiceCapabilities1> GetServiceCapabilitiesAsync() => Channel.GetServiceCapabilitiesAsync();

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAccessProfileInfoResponse> AccessRulesPort.GetAccessProfileInfoAsync(GetAccessProfileInfoRequest request) => Channel.GetAccessProfileInfoAsync(request);

        public Task<GetAccessProfileInfoResponse> GetAccessProfileInfoAsync(string[] Token)
        {
            var inValue = new GetAccessProfileInfoRequest();
            inValue.Token = Token;
            return ((AccessRulesPort)(this)).GetAccessProfileInfoAsync(inValue);
        }

        public System.Threading.Tasks.Task<GetAccessProfileInfoListResponse> GetAccessProfileInfoListAsync(GetAccessProfileInfoListRequest request) => Channel.GetAccessProfileInfoListAsync(request);

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAccessProfilesResponse> AccessRulesPort.GetAccessProfilesAsync(GetAccessProfilesRequest request) => Channel.GetAccessProfilesAsync(request);

        public Task<GetAccessProfilesResponse> GetAccessProfilesAsync(string[] Token)
        {
            var inValue = new GetAccessProfilesRequest();
            inValue.Token = Token;
            return ((AccessRulesPort)(this)).GetAccessProfilesAsync(inValue);
        }

        public System.Threading.Tasks.Task<GetAccessProfileListResponse> GetAccessProfileListAsync(GetAccessProfileListRequest request) => Channel.GetAccessProfileListAsync(request);

        public System.Threading.Tasks.Task<string> CreateAccessProfileAsync(AccessProfile AccessProfile) => Channel.CreateAccessProfileAsync(AccessProfile);
        public System.Threading.Tasks.Task ModifyAccessProfileAsync(AccessProfile AccessProfile) => Channel.ModifyAccessProfileAsync(AccessProfile);
        public System.Threading.Tasks.Task SetAccessProfileAsync(AccessProfile AccessProfile) => Channel.SetAccessProfileAsync(AccessProfile);
        public System.Threading.Tasks.Task DeleteAccessProfileAsync(string Token) => Channel.DeleteAccessProfileAsync(Token);
        public virtual Task OpenAsync() => Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginOpen(null, null), ((ICommunicationObject)(this)).EndOpen);
        public virtual Task CloseAsync() => Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginClose(null, null), ((ICommunicationObject)(this)).EndClose);
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetActions", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class GetActionsRequest
    {
        public GetActionsRequest() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetActionsResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class GetActionsResponse
    {
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Action")]
        public Action[] Action;

        public GetActionsResponse() { }

        public GetActionsResponse(Action[] Action) { this.Action = Action; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateActions", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class CreateActionsRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Action")]
        public ActionConfiguration[] Action;

        public CreateActionsRequest() { }

        public CreateActionsRequest(ActionConfiguration[] Action) { this.Action = Action; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateActionsResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class CreateActionsResponse
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Action")]
        public Action[] Action;

        public CreateActionsResponse() { }
        public CreateActionsResponse(Action[] Action) { this.Action = Action; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "DeleteActions", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class DeleteActionsRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Token")]
        public string[] Token;

        public DeleteActionsRequest() { }

        public DeleteActionsRequest(string[] Token) { this.Token = Token; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "DeleteActionsResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class DeleteActionsResponse
    {
        public DeleteActionsResponse() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "ModifyActions", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class ModifyActionsRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Action")]
        public Action[] Action;

        public ModifyActionsRequest() { }

        public ModifyActionsRequest(Action[] Action) { this.Action = Action; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "ModifyActionsResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class ModifyActionsResponse
    {
        public ModifyActionsResponse() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetActionTriggers", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class GetActionTriggersRequest
    {
        public GetActionTriggersRequest() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "GetActionTriggersResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class GetActionTriggersResponse
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("ActionTrigger")]
        public ActionTrigger[] ActionTrigger;

        public GetActionTriggersResponse() { }

        public GetActionTriggersResponse(ActionTrigger[] ActionTrigger) { this.ActionTrigger = ActionTrigger; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateActionTriggers", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class CreateActionTriggersRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("ActionTrigger")]
        public ActionTriggerConfiguration[] ActionTrigger;

        public CreateActionTriggersRequest() { }

        public CreateActionTriggersRequest(ActionTriggerConfiguration[] ActionTrigger) { this.ActionTrigger = ActionTrigger; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateActionTriggersResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class CreateActionTriggersResponse
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("ActionTrigger")]
        public ActionTrigger[] ActionTrigger;

        public CreateActionTriggersResponse() { }
        public CreateActionTriggersResponse(ActionTrigger[] ActionTrigger) { this.ActionTrigger = ActionTrigger; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "DeleteActionTriggers", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class DeleteActionTriggersRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("Token")]
        public string[] Token;

        public DeleteActionTriggersRequest() { }

        public DeleteActionTriggersRequest(string[] Token) { this.Token = Token; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "DeleteActionTriggersResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class DeleteActionTriggersResponse
    {
        public DeleteActionTriggersResponse() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "ModifyActionTriggers", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class ModifyActionTriggersRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/actionengine/wsdl", Order = 0)]
        [XmlElement("ActionTrigger")]
        public ActionTrigger[] ActionTrigger;

        public ModifyActionTriggersRequest() { }

        public ModifyActionTriggersRequest(ActionTrigger[] ActionTrigger) { this.ActionTrigger = ActionTrigger; }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName = "ModifyActionTriggersResponse", WrapperNamespace = "http://www.onvif.org/ver10/actionengine/wsdl", IsWrapped = true)]
    public class ModifyActionTriggersResponse
    {
        public ModifyActionTriggersResponse() { }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    public class ActionEnginePortClient : ClientBase<ActionEnginePort>, ActionEnginePort
    {
        public ActionEnginePortClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public System.Threading.Tasks.Task<SupportedActions> GetSupportedActionsAsync() => Channel.GetSupportedActionsAsync();

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetActionsResponse> ActionEnginePort.GetActionsAsync(GetActionsRequest request) => Channel.GetActionsAsync(request);

        public Task<GetActionsResponse> GetActionsAsync()
        {
            var inValue = new GetActionsRequest();
            return ((ActionEnginePort)(this)).GetActionsAsync(inValue);
        }

        public System.Threading.Tasks.Task<CreateActionsResponse> CreateActionsAsync(CreateActionsRequest request) => Channel.CreateActionsAsync(request);

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<DeleteActionsResponse> ActionEnginePort.DeleteActionsAsync(DeleteActionsRequest request) => Channel.DeleteActionsAsync(request);

        public Task<DeleteActionsResponse> DeleteActionsAsync(string[] Token)
        {
            var inValue = new DeleteActionsRequest();
            inValue.Token = Token;
            return ((ActionEnginePort)(this)).DeleteActionsAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<ModifyActionsResponse> ActionEnginePort.ModifyActionsAsync(ModifyActionsRequest request) => Channel.ModifyActionsAsync(request);

        public Task<ModifyActionsResponse> ModifyActionsAsync(Action[] Action)
        {
            var inValue = new ModifyActionsRequest();
            inValue.Action = Action;
            return ((ActionEnginePort)(this)).ModifyActionsAsync(inValue);
        }

        public System.Threading.Tasks.Task<ActionEngineCapabilities> GetServiceCapabilitiesAsync() => Channel.GetServiceCapabilitiesAsync();

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetActionTriggersResponse> ActionEnginePort.GetActionTriggersAsync(GetActionTriggersRequest request) => Channel.GetActionTriggersAsync(request);

        public Task<GetActionTriggersResponse> GetActionTriggersAsync()
        {
            GetActionTriggersRequest inValue = new GetActionTriggersRequest();
            return ((ActionEnginePort)(this)).GetActionTriggersAsync(inValue);
        }

        public System.Threading.Tasks.Task<CreateActionTriggersResponse> CreateActionTriggersAsync(CreateActionTriggersRequest request) => Channel.CreateActionTriggersAsync(request);

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<DeleteActionTriggersResponse> ActionEnginePort.DeleteActionTriggersAsync(DeleteActionTriggersRequest request) => Channel.DeleteActionTriggersAsync(request);

        public Task<DeleteActionTriggersResponse> DeleteActionTriggersAsync(string[] Token)
        {
            DeleteActionTriggersRequest inValue = new DeleteActionTriggersRequest();
            inValue.Token = Token;
            return ((ActionEnginePort)(this)).DeleteActionTriggersAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<ModifyActionTriggersResponse> ActionEnginePort.ModifyActionTriggersAsync(ModifyActionTriggersRequest request) => Channel.ModifyActionTriggersAsync(request);

        public Task<ModifyActionTriggersResponse> ModifyActionTriggersAsync(ActionTrigger[] ActionTrigger)
        {
            ModifyActionTriggersRequest inValue = new ModifyActionTriggersRequest();
            inValue.ActionTrigger = ActionTrigger;
            return ((ActionEnginePort)(this)).ModifyActionTriggersAsync(inValue);
        }

        public virtual Task OpenAsync() => Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginOpen(null, null), ((ICommunicationObject)(this)).EndOpen);
        public virtual Task CloseAsync() => Task.Factory.FromAsync(((ICommunicationObject)(this)).BeginClose(null, null), ((ICommunicationObject)(this)).EndClose);
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateRSAKeyPair", WrapperNamespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", IsWrapped = true)]
    public class CreateRSAKeyPairRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", Order = 0)]
        [XmlElement(DataType = "nonNegativeInteger")]
        public string KeyLength;

        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", Order = 1)]
        public string Alias;

        public CreateRSAKeyPairRequest() { }

        public CreateRSAKeyPairRequest(string KeyLength, string Alias)
        {
            this.KeyLength = KeyLength;
            this.Alias = Alias;
        }
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName = "CreateRSAKeyPairResponse", WrapperNamespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", IsWrapped = true)]
    public class CreateRSAKeyPairResponse
    {
        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", Order = 0)]
        [XmlElement(DataType = "NCName")]
        public string KeyID;

        [MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/advancedsecurity/wsdl", Order = 1)]
        [XmlElement(DataType = "duration")]
        public string EstimatedCreationTime;

        public CreateRSAKeyPairResponse() { }

        public CreateRSAKeyPairResponse(string KeyID, string EstimatedCreationTime)
        {
            this.KeyID = KeyID;
            this.EstimatedCreationTime = EstimatedCreationTime;
        }
    }
}
