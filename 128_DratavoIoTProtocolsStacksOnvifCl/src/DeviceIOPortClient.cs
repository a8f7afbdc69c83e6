namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public class DeviceIOPortClient : System.ServiceModel.ClientBase<DeviceIOPort>, DeviceIOPort {

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIOPortClient"/> class.
        /// </summary>
        public DeviceIOPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        /// <summary>
        /// DeviceIO capabilities
        /// </summary>
        public System.Threading.Tasks.Task<Capabilities3> GetServiceCapabilitiesAsync() {
            return base.Channel.GetServiceCapabilitiesAsync();
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRelayOutputOptionsResponse> DeviceIOPort.GetRelayOutputOptionsAsync(GetRelayOutputOptionsRequest request) {
            return base.Channel.GetRelayOutputOptionsAsync(request);
        }

        public System.Threading.Tasks.Task<GetRelayOutputOptionsResponse> GetRelayOutputOptionsAsync(string RelayOutputToken) {
            GetRelayOutputOptionsRequest inValue = new GetRelayOutputOptionsRequest();
            inValue.RelayOutputToken = RelayOutputToken;
            return ((DeviceIOPort)(this)).GetRelayOutputOptionsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAudioSourcesResponse> DeviceIOPort.GetAudioSourcesAsync(GetAudioSourcesRequest request) {
            return base.Channel.GetAudioSourcesAsync(request);
        }

        /// <summary>
        /// Gets a list of existing audio sources that belong to the device.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioSourcesResponse> GetAudioSourcesAsync() {
            GetAudioSourcesRequest inValue = new GetAudioSourcesRequest();
            return ((DeviceIOPort)(this)).GetAudioSourcesAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAudioOutputsResponse> DeviceIOPort.GetAudioOutputsAsync(GetAudioOutputsRequest request) {
            return base.Channel.GetAudioOutputsAsync(request);
        }

        /// <summary>
        /// Gets a list of existing audio outputs that belong to the device.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioOutputsResponse> GetAudioOutputsAsync() {
            GetAudioOutputsRequest inValue = new GetAudioOutputsRequest();
            return ((DeviceIOPort)(this)).GetAudioOutputsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVideoSourcesResponse> DeviceIOPort.GetVideoSourcesAsync(GetVideoSourcesRequest request) {
            return base.Channel.GetVideoSourcesAsync(request);
        }

        /// <summary>
        /// Gets a list of existing video sources that belong to the device.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoSourcesResponse> GetVideoSourcesAsync() {
            GetVideoSourcesRequest inValue = new GetVideoSourcesRequest();
            return ((DeviceIOPort)(this)).GetVideoSourcesAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVideoOutputsResponse> DeviceIOPort.GetVideoOutputsAsync(GetVideoOutputsRequest request) {
            return base.Channel.GetVideoOutputsAsync(request);
        }

        /// <summary>
        /// Gets a list of existing video outputs that belong to the device.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoOutputsResponse> GetVideoOutputsAsync() {
            GetVideoOutputsRequest inValue = new GetVideoOutputsRequest();
            return ((DeviceIOPort)(this)).GetVideoOutputsAsync(inValue);
        }

        /// <summary>
        /// Gets the video source configuration from an existing token specified in the request.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoSourceConfigurationResponse> GetVideoSourceConfigurationAsync(GetVideoSourceConfigurationRequest request) {
            return base.Channel.GetVideoSourceConfigurationAsync(request);
        }

        /// <summary>
        /// Gets the video output configuration from an existing token specified in the request.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoOutputConfigurationResponse> GetVideoOutputConfigurationAsync(GetVideoOutputConfigurationRequest request) {
            return base.Channel.GetVideoOutputConfigurationAsync(request);
        }

        /// <summary>
        /// Gets the audio source configuration from an existing token specified in the request.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioSourceConfigurationResponse> GetAudioSourceConfigurationAsync(GetAudioSourceConfigurationRequest request) {
            return base.Channel.GetAudioSourceConfigurationAsync(request);
        }

        /// <summary>
        /// Gets the audio output configuration from an existing token specified in the request.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioOutputConfigurationResponse> GetAudioOutputConfigurationAsync(GetAudioOutputConfigurationRequest request) {
            return base.Channel.GetAudioOutputConfigurationAsync(request);
        }

        /// <summary>
        /// Sets the video source configuration to the device.
        /// </summary>
        public System.Threading.Tasks.Task<SetVideoSourceConfigurationResponse> SetVideoSourceConfigurationAsync(SetVideoSourceConfigurationRequest request) {
            return base.Channel.SetVideoSourceConfigurationAsync(request);
        }

        /// <summary>
        /// Sets the video output configuration to the device.
        /// </summary>
        public System.Threading.Tasks.Task<SetVideoOutputConfigurationResponse> SetVideoOutputConfigurationAsync(SetVideoOutputConfigurationRequest request) {
            return base.Channel.SetVideoOutputConfigurationAsync(request);
        }

        /// <summary>
        /// Sets the audio source configuration to the device.
        /// </summary>
        public System.Threading.Tasks.Task<SetAudioSourceConfigurationResponse> SetAudioSourceConfigurationAsync(SetAudioSourceConfigurationRequest request) {
            return base.Channel.SetAudioSourceConfigurationAsync(request);
        }

        /// <summary>
        /// Sets the audio output configuration to the device.
        /// </summary>
        public System.Threading.Tasks.Task<SetAudioOutputConfigurationResponse> SetAudioOutputConfigurationAsync(SetAudioOutputConfigurationRequest request) {
            return base.Channel.SetAudioOutputConfigurationAsync(request);
        }

        /// <summary>
        /// Gets the possible options for the processing of the video source.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoSourceConfigurationOptionsResponse> GetVideoSourceConfigurationOptionsAsync(GetVideoSourceConfigurationOptionsRequest request) {
            return base.Channel.GetVideoSourceConfigurationOptionsAsync(request);
        }

        /// <summary>
        /// Gets the possible options for the processing of the video output.
        /// </summary>
        public System.Threading.Tasks.Task<GetVideoOutputConfigurationOptionsResponse> GetVideoOutputConfigurationOptionsAsync(GetVideoOutputConfigurationOptionsRequest request) {
            return base.Channel.GetVideoOutputConfigurationOptionsAsync(request);
        }

        /// <summary>
        /// Gets the possible options for the processing of the audio source.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioSourceConfigurationOptionsResponse> GetAudioSourceConfigurationOptionsAsync(GetAudioSourceConfigurationOptionsRequest request) {
            return base.Channel.GetAudioSourceConfigurationOptionsAsync(request);
        }

        /// <summary>
        /// Gets the possible options for the processing of the audio output.
        /// </summary>
        public System.Threading.Tasks.Task<GetAudioOutputConfigurationOptionsResponse> GetAudioOutputConfigurationOptionsAsync(GetAudioOutputConfigurationOptionsRequest request) {
            return base.Channel.GetAudioOutputConfigurationOptionsAsync(request);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRelayOutputsResponse> DeviceIOPort.GetRelayOutputsAsync(GetRelayOutputsRequest request) {
            return base.Channel.GetRelayOutputsAsync(request);
        }

        public System.Threading.Tasks.Task<GetRelayOutputsResponse> GetRelayOutputsAsync() {
            GetRelayOutputsRequest inValue = new GetRelayOutputsRequest();
            return ((DeviceIOPort)(this)).GetRelayOutputsAsync(inValue);
        }

        public System.Threading.Tasks.Task SetRelayOutputSettingsAsync(RelayOutput RelayOutput) {
            return base.Channel.SetRelayOutputSettingsAsync(RelayOutput);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetRelayOutputStateResponse> DeviceIOPort.SetRelayOutputStateAsync(SetRelayOutputStateRequest request) {
            return base.Channel.SetRelayOutputStateAsync(request);
        }

        public System.Threading.Tasks.Task<SetRelayOutputStateResponse> SetRelayOutputStateAsync(string RelayOutputToken, RelayLogicalState LogicalState) {
            SetRelayOutputStateRequest inValue = new SetRelayOutputStateRequest();
            inValue.RelayOutputToken = RelayOutputToken;
            inValue.LogicalState = LogicalState;
            return ((DeviceIOPort)(this)).SetRelayOutputStateAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDigitalInputsResponse> DeviceIOPort.GetDigitalInputsAsync(GetDigitalInputsRequest request) {
            return base.Channel.GetDigitalInputsAsync(request);
        }

        public System.Threading.Tasks.Task<GetDigitalInputsResponse> GetDigitalInputsAsync() {
            GetDigitalInputsRequest inValue = new GetDigitalInputsRequest();
            return ((DeviceIOPort)(this)).GetDigitalInputsAsync(inValue);
        }

        public System.Threading.Tasks.Task<DigitalInputConfigurationOptions> GetDigitalInputConfigurationOptionsAsync(string Token) {
            return base.Channel.GetDigitalInputConfigurationOptionsAsync(Token);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SetDigitalInputConfigurationsResponse> DeviceIOPort.SetDigitalInputConfigurationsAsync(SetDigitalInputConfigurationsRequest request) {
            return base.Channel.SetDigitalInputConfigurationsAsync(request);
        }

        public System.Threading.Tasks.Task<SetDigitalInputConfigurationsResponse> SetDigitalInputConfigurationsAsync(DigitalInput[] DigitalInputs) {
            SetDigitalInputConfigurationsRequest inValue = new SetDigitalInputConfigurationsRequest();
            inValue.DigitalInputs = DigitalInputs;
            return ((DeviceIOPort)(this)).SetDigitalInputConfigurationsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSerialPortsResponse> DeviceIOPort.GetSerialPortsAsync(GetSerialPortsRequest request) {
            return base.Channel.GetSerialPortsAsync(request);
        }

        public System.Threading.Tasks.Task<GetSerialPortsResponse> GetSerialPortsAsync() {
            GetSerialPortsRequest inValue = new GetSerialPortsRequest();
            return ((DeviceIOPort)(this)).GetSerialPortsAsync(inValue);
        }

        public System.Threading.Tasks.Task<SerialPortConfiguration> GetSerialPortConfigurationAsync(string SerialPortToken) {
            return base.Channel.GetSerialPortConfigurationAsync(SerialPortToken);
        }

        public System.Threading.Tasks.Task SetSerialPortConfigurationAsync(SerialPortConfiguration SerialPortConfiguration, bool ForcePersistance) {
            return base.Channel.SetSerialPortConfigurationAsync(SerialPortConfiguration, ForcePersistance);
        }

        public System.Threading.Tasks.Task<SerialPortConfigurationOptions> GetSerialPortConfigurationOptionsAsync(string SerialPortToken) {
            return base.Channel.GetSerialPortConfigurationOptionsAsync(SerialPortToken);
        }

        /// <summary>
        /// Sends serial data and receives response in one request.
        /// </summary>
        public System.Threading.Tasks.Task<SendReceiveSerialCommandResponse> SendReceiveSerialCommandAsync(SendReceiveSerialCommandRequest request) {
            return base.Channel.SendReceiveSerialCommandAsync(request);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
