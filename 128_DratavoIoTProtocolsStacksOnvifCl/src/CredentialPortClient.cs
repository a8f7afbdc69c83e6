namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Xml;
    using system = global::System;
    
    
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThroughAttribute()]
    public partial class CredentialPortClient : System.ServiceModel.ClientBase<CredentialPort>, CredentialPort {
        
        public CredentialPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<ServiceCapabilities3> GetServiceCapabilitiesAsync() {
            return base.Channel.GetServiceCapabilitiesAsync();
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSupportedFormatTypesResponse> CredentialPort.GetSupportedFormatTypesAsync(GetSupportedFormatTypesRequest request) {
            return base.Channel.GetSupportedFormatTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSupportedFormatTypesResponse> GetSupportedFormatTypesAsync(string CredentialIdentifierTypeName) {
            GetSupportedFormatTypesRequest inValue = new GetSupportedFormatTypesRequest();
            inValue.CredentialIdentifierTypeName = CredentialIdentifierTypeName;
            return ((CredentialPort)(this)).GetSupportedFormatTypesAsync(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCredentialInfoResponse> CredentialPort.GetCredentialInfoAsync(GetCredentialInfoRequest request) {
            return base.Channel.GetCredentialInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCredentialInfoResponse> GetCredentialInfoAsync(string[] Token) {
            GetCredentialInfoRequest inValue = new GetCredentialInfoRequest();
            inValue.Token = Token;
            return ((CredentialPort)(this)).GetCredentialInfoAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<GetCredentialInfoListResponse> GetCredentialInfoListAsync(GetCredentialInfoListRequest request) {
            return base.Channel.GetCredentialInfoListAsync(request);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCredentialsResponse> CredentialPort.GetCredentialsAsync(GetCredentialsRequest request) {
            return base.Channel.GetCredentialsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCredentialsResponse> GetCredentialsAsync(string[] Token) {
            GetCredentialsRequest inValue = new GetCredentialsRequest();
            inValue.Token = Token;
            return ((CredentialPort)(this)).GetCredentialsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<GetCredentialListResponse> GetCredentialListAsync(GetCredentialListRequest request) {
            return base.Channel.GetCredentialListAsync(request);
        }
        
        public System.Threading.Tasks.Task<string> CreateCredentialAsync(Credential Credential, CredentialState State) {
            return base.Channel.CreateCredentialAsync(Credential, State);
        }
        
        public System.Threading.Tasks.Task SetCredentialAsync(CredentialData CredentialData) {
            return base.Channel.SetCredentialAsync(CredentialData);
        }
        
        public System.Threading.Tasks.Task ModifyCredentialAsync(Credential Credential) {
            return base.Channel.ModifyCredentialAsync(Credential);
        }
        
        public System.Threading.Tasks.Task DeleteCredentialAsync(string Token) {
            return base.Channel.DeleteCredentialAsync(Token);
        }
        
        public System.Threading.Tasks.Task<CredentialState> GetCredentialStateAsync(string Token) {
            return base.Channel.GetCredentialStateAsync(Token);
        }
        
        public System.Threading.Tasks.Task EnableCredentialAsync(string Token, string Reason) {
            return base.Channel.EnableCredentialAsync(Token, Reason);
        }
        
        public System.Threading.Tasks.Task DisableCredentialAsync(string Token, string Reason) {
            return base.Channel.DisableCredentialAsync(Token, Reason);
        }
        
        public System.Threading.Tasks.Task ResetAntipassbackViolationAsync(string CredentialToken) {
            return base.Channel.ResetAntipassbackViolationAsync(CredentialToken);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCredentialIdentifiersResponse> CredentialPort.GetCredentialIdentifiersAsync(GetCredentialIdentifiersRequest request) {
            return base.Channel.GetCredentialIdentifiersAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCredentialIdentifiersResponse> GetCredentialIdentifiersAsync(string CredentialToken) {
            GetCredentialIdentifiersRequest inValue = new GetCredentialIdentifiersRequest();
            inValue.CredentialToken = CredentialToken;
            return ((CredentialPort)(this)).GetCredentialIdentifiersAsync(inValue);
        }
        
        public System.Threading.Tasks.Task SetCredentialIdentifierAsync(string CredentialToken, CredentialIdentifier CredentialIdentifier) {
            return base.Channel.SetCredentialIdentifierAsync(CredentialToken, CredentialIdentifier);
        }
        
        public System.Threading.Tasks.Task DeleteCredentialIdentifierAsync(string CredentialToken, string CredentialIdentifierTypeName) {
            return base.Channel.DeleteCredentialIdentifierAsync(CredentialToken, CredentialIdentifierTypeName);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCredentialAccessProfilesResponse> CredentialPort.GetCredentialAccessProfilesAsync(GetCredentialAccessProfilesRequest request) {
            return base.Channel.GetCredentialAccessProfilesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCredentialAccessProfilesResponse> GetCredentialAccessProfilesAsync(string CredentialToken) {
            GetCredentialAccessProfilesRequest inValue = new GetCredentialAccessProfilesRequest();
            inValue.CredentialToken = CredentialToken;
            return ((CredentialPort)(this)).GetCredentialAccessProfilesAsync(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetCredentialAccessProfilesResponse> CredentialPort.SetCredentialAccessProfilesAsync(SetCredentialAccessProfilesRequest request) {
            return base.Channel.SetCredentialAccessProfilesAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetCredentialAccessProfilesResponse> SetCredentialAccessProfilesAsync(string CredentialToken, CredentialAccessProfile[] CredentialAccessProfile) {
            SetCredentialAccessProfilesRequest inValue = new SetCredentialAccessProfilesRequest();
            inValue.CredentialToken = CredentialToken;
            inValue.CredentialAccessProfile = CredentialAccessProfile;
            return ((CredentialPort)(this)).SetCredentialAccessProfilesAsync(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteCredentialAccessProfilesResponse> CredentialPort.DeleteCredentialAccessProfilesAsync(DeleteCredentialAccessProfilesRequest request) {
            return base.Channel.DeleteCredentialAccessProfilesAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteCredentialAccessProfilesResponse> DeleteCredentialAccessProfilesAsync(string CredentialToken, string[] AccessProfileToken) {
            DeleteCredentialAccessProfilesRequest inValue = new DeleteCredentialAccessProfilesRequest();
            inValue.CredentialToken = CredentialToken;
            inValue.AccessProfileToken = AccessProfileToken;
            return ((CredentialPort)(this)).DeleteCredentialAccessProfilesAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<GetWhitelistResponse> GetWhitelistAsync(GetWhitelistRequest request) {
            return base.Channel.GetWhitelistAsync(request);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddToWhitelistResponse> CredentialPort.AddToWhitelistAsync(AddToWhitelistRequest request) {
            return base.Channel.AddToWhitelistAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddToWhitelistResponse> AddToWhitelistAsync(CredentialIdentifierItem[] Identifier, System.Xml.XmlElement[] Any) {
            AddToWhitelistRequest inValue = new AddToWhitelistRequest();
            inValue.Identifier = Identifier;
            inValue.Any = Any;
            return ((CredentialPort)(this)).AddToWhitelistAsync(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RemoveFromWhitelistResponse> CredentialPort.RemoveFromWhitelistAsync(RemoveFromWhitelistRequest request) {
            return base.Channel.RemoveFromWhitelistAsync(request);
        }
        
        public System.Threading.Tasks.Task<RemoveFromWhitelistResponse> RemoveFromWhitelistAsync(CredentialIdentifierItem[] Identifier, System.Xml.XmlElement[] Any) {
            RemoveFromWhitelistRequest inValue = new RemoveFromWhitelistRequest();
            inValue.Identifier = Identifier;
            inValue.Any = Any;
            return ((CredentialPort)(this)).RemoveFromWhitelistAsync(inValue);
        }
        
        public System.Threading.Tasks.Task DeleteWhitelistAsync() {
            return base.Channel.DeleteWhitelistAsync();
        }
        
        public System.Threading.Tasks.Task<GetBlacklistResponse> GetBlacklistAsync(GetBlacklistRequest request) {
            return base.Channel.GetBlacklistAsync(request);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddToBlacklistResponse> CredentialPort.AddToBlacklistAsync(AddToBlacklistRequest request) {
            return base.Channel.AddToBlacklistAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddToBlacklistResponse> AddToBlacklistAsync(CredentialIdentifierItem[] Identifier, System.Xml.XmlElement[] Any) {
            AddToBlacklistRequest inValue = new AddToBlacklistRequest();
            inValue.Identifier = Identifier;
            inValue.Any = Any;
            return ((CredentialPort)(this)).AddToBlacklistAsync(inValue);
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RemoveFromBlacklistResponse> CredentialPort.RemoveFromBlacklistAsync(RemoveFromBlacklistRequest request) {
            return base.Channel.RemoveFromBlacklistAsync(request);
        }
        
        public System.Threading.Tasks.Task<RemoveFromBlacklistResponse> RemoveFromBlacklistAsync(CredentialIdentifierItem[] Identifier, System.Xml.XmlElement[] Any) {
            RemoveFromBlacklistRequest inValue = new RemoveFromBlacklistRequest();
            inValue.Identifier = Identifier;
            inValue.Any = Any;
            return ((CredentialPort)(this)).RemoveFromBlacklistAsync(inValue);
        }
        
        public System.Threading.Tasks.Task DeleteBlacklistAsync() {
            return base.Channel.DeleteBlacklistAsync();
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
