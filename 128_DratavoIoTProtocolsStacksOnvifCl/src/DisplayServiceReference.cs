namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    using System.Xml.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLayout", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetLayoutRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public GetLayoutRequest() {
        }
        
        public GetLayoutRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLayoutResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetLayoutResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public Layout Layout;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public GetLayoutResponse() {
        }
        
        public GetLayoutResponse(Layout Layout, System.Xml.XmlElement[] Any) {
            this.Layout = Layout;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetLayout", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetLayoutRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public Layout Layout;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public SetLayoutRequest() {
        }
        
        public SetLayoutRequest(string VideoOutput, Layout Layout, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Layout = Layout;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetLayoutResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetLayoutResponse {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.Xml.XmlElement[] Any;
        
        public SetLayoutResponse() {
        }
        
        public SetLayoutResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDisplayOptions", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetDisplayOptionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public GetDisplayOptionsRequest() {
        }
        
        public GetDisplayOptionsRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDisplayOptionsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetDisplayOptionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public LayoutOptions LayoutOptions;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public CodingCapabilities CodingCapabilities;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public GetDisplayOptionsResponse() {
        }
        
        public GetDisplayOptionsResponse(LayoutOptions LayoutOptions, CodingCapabilities CodingCapabilities, System.Xml.XmlElement[] Any) {
            this.LayoutOptions = LayoutOptions;
            this.CodingCapabilities = CodingCapabilities;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurations", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetPaneConfigurationsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationsRequest() {
        }
        
        public GetPaneConfigurationsRequest(string VideoOutput, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetPaneConfigurationsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("PaneConfiguration")]
        public PaneConfiguration[] PaneConfiguration;
        
        public GetPaneConfigurationsResponse() {
        }
        
        public GetPaneConfigurationsResponse(PaneConfiguration[] PaneConfiguration) {
            this.PaneConfiguration = PaneConfiguration;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetPaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public string Pane;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationRequest() {
        }
        
        public GetPaneConfigurationRequest(string VideoOutput, string Pane, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.Pane = Pane;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class GetPaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public PaneConfiguration PaneConfiguration;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public GetPaneConfigurationResponse() {
        }
        
        public GetPaneConfigurationResponse(PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurations", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetPaneConfigurationsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute("PaneConfiguration")]
        public PaneConfiguration[] PaneConfiguration;
        
        public SetPaneConfigurationsRequest() {
        }
        
        public SetPaneConfigurationsRequest(string VideoOutput, PaneConfiguration[] PaneConfiguration) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurationsResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetPaneConfigurationsResponse {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationsResponse() {
        }
        
        public SetPaneConfigurationsResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetPaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public PaneConfiguration PaneConfiguration;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationRequest() {
        }
        
        public SetPaneConfigurationRequest(string VideoOutput, PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SetPaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class SetPaneConfigurationResponse {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.Xml.XmlElement[] Any;
        
        public SetPaneConfigurationResponse() {
        }
        
        public SetPaneConfigurationResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreatePaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class CreatePaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public PaneConfiguration PaneConfiguration;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public CreatePaneConfigurationRequest() {
        }
        
        public CreatePaneConfigurationRequest(string VideoOutput, PaneConfiguration PaneConfiguration, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneConfiguration = PaneConfiguration;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CreatePaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class CreatePaneConfigurationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string PaneToken;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.Xml.XmlElement[] Any;
        
        public CreatePaneConfigurationResponse() {
        }
        
        public CreatePaneConfigurationResponse(string PaneToken, System.Xml.XmlElement[] Any) {
            this.PaneToken = PaneToken;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeletePaneConfiguration", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class DeletePaneConfigurationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=0)]
        public string VideoOutput;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/display/wsdl", Order=1)]
        public string PaneToken;
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public System.Xml.XmlElement[] Any;
        
        public DeletePaneConfigurationRequest() {
        }
        
        public DeletePaneConfigurationRequest(string VideoOutput, string PaneToken, System.Xml.XmlElement[] Any) {
            this.VideoOutput = VideoOutput;
            this.PaneToken = PaneToken;
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeletePaneConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/display/wsdl", IsWrapped=true)]
    public class DeletePaneConfigurationResponse {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.Xml.XmlElement[] Any;
        
        public DeletePaneConfigurationResponse() {
        }
        
        public DeletePaneConfigurationResponse(System.Xml.XmlElement[] Any) {
            this.Any = Any;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public class DisplayPortClient : System.ServiceModel.ClientBase<DisplayPort>, DisplayPort {
        
        public DisplayPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<Capabilities4> GetServiceCapabilitiesAsync() {
            return base.Channel.GetServiceCapabilitiesAsync();
        }
        
        public System.Threading.Tasks.Task<GetLayoutResponse> GetLayoutAsync(GetLayoutRequest request) {
            return base.Channel.GetLayoutAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetLayoutResponse> SetLayoutAsync(SetLayoutRequest request) {
            return base.Channel.SetLayoutAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDisplayOptionsResponse> GetDisplayOptionsAsync(GetDisplayOptionsRequest request) {
            return base.Channel.GetDisplayOptionsAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPaneConfigurationsResponse> DisplayPort.GetPaneConfigurationsAsync(GetPaneConfigurationsRequest request) {
            return base.Channel.GetPaneConfigurationsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPaneConfigurationsResponse> GetPaneConfigurationsAsync(string VideoOutput, System.Xml.XmlElement[] Any) {
            GetPaneConfigurationsRequest inValue = new GetPaneConfigurationsRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.Any = Any;
            return ((DisplayPort)(this)).GetPaneConfigurationsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<GetPaneConfigurationResponse> GetPaneConfigurationAsync(GetPaneConfigurationRequest request) {
            return base.Channel.GetPaneConfigurationAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetPaneConfigurationsResponse> DisplayPort.SetPaneConfigurationsAsync(SetPaneConfigurationsRequest request) {
            return base.Channel.SetPaneConfigurationsAsync(request);
        }
        
        public System.Threading.Tasks.Task<SetPaneConfigurationsResponse> SetPaneConfigurationsAsync(string VideoOutput, PaneConfiguration[] PaneConfiguration) {
            SetPaneConfigurationsRequest inValue = new SetPaneConfigurationsRequest();
            inValue.VideoOutput = VideoOutput;
            inValue.PaneConfiguration = PaneConfiguration;
            return ((DisplayPort)(this)).SetPaneConfigurationsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<SetPaneConfigurationResponse> SetPaneConfigurationAsync(SetPaneConfigurationRequest request) {
            return base.Channel.SetPaneConfigurationAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreatePaneConfigurationResponse> CreatePaneConfigurationAsync(CreatePaneConfigurationRequest request) {
            return base.Channel.CreatePaneConfigurationAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePaneConfigurationResponse> DeletePaneConfigurationAsync(DeletePaneConfigurationRequest request) {
            return base.Channel.DeletePaneConfigurationAsync(request);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
