namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RecordingPortClient : System.ServiceModel.ClientBase<Onvif.Client.RecordingPort>, Onvif.Client.RecordingPort
    {
        public RecordingPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public System.Threading.Tasks.Task<Onvif.Client.Capabilities11> GetServiceCapabilitiesAsync()
        {
            return base.Channel.GetServiceCapabilitiesAsync();
        }
        
        public System.Threading.Tasks.Task<string> CreateRecordingAsync(Onvif.Client.RecordingConfiguration RecordingConfiguration)
        {
            return base.Channel.CreateRecordingAsync(RecordingConfiguration);
        }

        public System.Threading.Tasks.Task DeleteRecordingAsync(string RecordingToken)
        {
            return base.Channel.DeleteRecordingAsync(RecordingToken);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Onvif.Client.GetRecordingsResponse> Onvif.Client.RecordingPort.GetRecordingsAsync(Onvif.Client.GetRecordingsRequest request)
        {
            return base.Channel.GetRecordingsAsync(request);
        }

        public System.Threading.Tasks.Task<Onvif.Client.GetRecordingsResponse> GetRecordingsAsync()
        {
            Onvif.Client.GetRecordingsRequest inValue = new Onvif.Client.GetRecordingsRequest();
            return ((Onvif.Client.RecordingPort)(this)).GetRecordingsAsync(inValue);
        }

        public System.Threading.Tasks.Task SetRecordingConfigurationAsync(string RecordingToken, Onvif.Client.RecordingConfiguration RecordingConfiguration)
        {
            return base.Channel.SetRecordingConfigurationAsync(RecordingToken, RecordingConfiguration);
        }

        public System.Threading.Tasks.Task<Onvif.Client.RecordingConfiguration> GetRecordingConfigurationAsync(string RecordingToken)
        {
            return base.Channel.GetRecordingConfigurationAsync(RecordingToken);
        }

        public System.Threading.Tasks.Task<Onvif.Client.RecordingOptions> GetRecordingOptionsAsync(string RecordingToken)
        {
            return base.Channel.GetRecordingOptionsAsync(RecordingToken);
        }

        public System.Threading.Tasks.Task<string> CreateTrackAsync(string RecordingToken, Onvif.Client.TrackConfiguration TrackConfiguration)
        {
            return base.Channel.CreateTrackAsync(RecordingToken, TrackConfiguration);
        }

        public System.Threading.Tasks.Task DeleteTrackAsync(string RecordingToken, string TrackToken)
        {
            return base.Channel.DeleteTrackAsync(RecordingToken, TrackToken);
        }

        public System.Threading.Tasks.Task<Onvif.Client.TrackConfiguration> GetTrackConfigurationAsync(string RecordingToken, string TrackToken)
        {
            return base.Channel.GetTrackConfigurationAsync(RecordingToken, TrackToken);
        }

        public System.Threading.Tasks.Task SetTrackConfigurationAsync(string RecordingToken, string TrackToken, Onvif.Client.TrackConfiguration TrackConfiguration)
        {
            return base.Channel.SetTrackConfigurationAsync(RecordingToken, TrackToken, TrackConfiguration);
        }

        public System.Threading.Tasks.Task<Onvif.Client.CreateRecordingJobResponse> CreateRecordingJobAsync(Onvif.Client.CreateRecordingJobRequest request)
        {
            return base.Channel.CreateRecordingJobAsync(request);
        }

        public System.Threading.Tasks.Task DeleteRecordingJobAsync(string JobToken)
        {
            return base.Channel.DeleteRecordingJobAsync(JobToken);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Onvif.Client.GetRecordingJobsResponse> Onvif.Client.RecordingPort.GetRecordingJobsAsync(Onvif.Client.GetRecordingJobsRequest request)
        {
            return base.Channel.GetRecordingJobsAsync(request);
        }

        public System.Threading.Tasks.Task<Onvif.Client.GetRecordingJobsResponse> GetRecordingJobsAsync()
        {
            Onvif.Client.GetRecordingJobsRequest inValue = new Onvif.Client.GetRecordingJobsRequest();
            return ((Onvif.Client.RecordingPort)(this)).GetRecordingJobsAsync(inValue);
        }

        public System.Threading.Tasks.Task<Onvif.Client.SetRecordingJobConfigurationResponse> SetRecordingJobConfigurationAsync(Onvif.Client.SetRecordingJobConfigurationRequest request)
        {
            return base.Channel.SetRecordingJobConfigurationAsync(request);
        }

        public System.Threading.Tasks.Task<Onvif.Client.RecordingJobConfiguration> GetRecordingJobConfigurationAsync(string JobToken)
        {
            return base.Channel.GetRecordingJobConfigurationAsync(JobToken);
        }

        public System.Threading.Tasks.Task SetRecordingJobModeAsync(string JobToken, string Mode)
        {
            return base.Channel.SetRecordingJobModeAsync(JobToken, Mode);
        }

        public System.Threading.Tasks.Task<Onvif.Client.RecordingJobStateInformation> GetRecordingJobStateAsync(string JobToken)
        {
            return base.Channel.GetRecordingJobStateAsync(JobToken);
        }

        public System.Threading.Tasks.Task<Onvif.Client.ExportRecordedDataResponse> ExportRecordedDataAsync(Onvif.Client.ExportRecordedDataRequest request)
        {
            return base.Channel.ExportRecordedDataAsync(request);
        }

        public System.Threading.Tasks.Task<Onvif.Client.StopExportRecordedDataResponse> StopExportRecordedDataAsync(Onvif.Client.StopExportRecordedDataRequest request)
        {
            return base.Channel.StopExportRecordedDataAsync(request);
        }

        public System.Threading.Tasks.Task<Onvif.Client.GetExportRecordedDataStateResponse> GetExportRecordedDataStateAsync(Onvif.Client.GetExportRecordedDataStateRequest request)
        {
            return base.Channel.GetExportRecordedDataStateAsync(request);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
