#pragma warning disable 1591

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    public class SearchPortClient : System.ServiceModel.ClientBase<SearchPort>, SearchPort {
        
        public SearchPortClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public System.Threading.Tasks.Task<Capabilities13> GetServiceCapabilitiesAsync() {
            return base.Channel.GetServiceCapabilitiesAsync();
        }
        
        public System.Threading.Tasks.Task<RecordingSummary> GetRecordingSummaryAsync() {
            return base.Channel.GetRecordingSummaryAsync();
        }
        
        public System.Threading.Tasks.Task<RecordingInformation> GetRecordingInformationAsync(string RecordingToken) {
            return base.Channel.GetRecordingInformationAsync(RecordingToken);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMediaAttributesResponse> SearchPort.GetMediaAttributesAsync(GetMediaAttributesRequest request) {
            return base.Channel.GetMediaAttributesAsync(request);
        }

        public System.Threading.Tasks.Task<GetMediaAttributesResponse> GetMediaAttributesAsync(string[] RecordingTokens, System.DateTime Time) {
            GetMediaAttributesRequest inValue = new GetMediaAttributesRequest();
            inValue.RecordingTokens = RecordingTokens;
            inValue.Time = Time;
            return ((SearchPort)(this)).GetMediaAttributesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindRecordingsResponse> SearchPort.FindRecordingsAsync(FindRecordingsRequest request) {
            return base.Channel.FindRecordingsAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindRecordingsResponse> FindRecordingsAsync(SearchScope Scope, int MaxMatches, string KeepAliveTime) {
            FindRecordingsRequest inValue = new FindRecordingsRequest();
            inValue.Scope = Scope;
            inValue.MaxMatches = MaxMatches;
            inValue.KeepAliveTime = KeepAliveTime;
            return ((SearchPort)(this)).FindRecordingsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRecordingSearchResultsResponse> SearchPort.GetRecordingSearchResultsAsync(GetRecordingSearchResultsRequest request) {
            return base.Channel.GetRecordingSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRecordingSearchResultsResponse> GetRecordingSearchResultsAsync(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
            GetRecordingSearchResultsRequest inValue = new GetRecordingSearchResultsRequest();
            inValue.SearchToken = SearchToken;
            inValue.MinResults = MinResults;
            inValue.MaxResults = MaxResults;
            inValue.WaitTime = WaitTime;
            return ((SearchPort)(this)).GetRecordingSearchResultsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindEventsResponse> SearchPort.FindEventsAsync(FindEventsRequest request) {
            return base.Channel.FindEventsAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindEventsResponse> FindEventsAsync(System.DateTime StartPoint, System.DateTime EndPoint, SearchScope Scope, EventFilter SearchFilter, bool IncludeStartState, int MaxMatches, string KeepAliveTime) {
            FindEventsRequest inValue = new FindEventsRequest();
            inValue.StartPoint = StartPoint;
            inValue.EndPoint = EndPoint;
            inValue.Scope = Scope;
            inValue.SearchFilter = SearchFilter;
            inValue.IncludeStartState = IncludeStartState;
            inValue.MaxMatches = MaxMatches;
            inValue.KeepAliveTime = KeepAliveTime;
            return ((SearchPort)(this)).FindEventsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventSearchResultsResponse> SearchPort.GetEventSearchResultsAsync(GetEventSearchResultsRequest request) {
            return base.Channel.GetEventSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventSearchResultsResponse> GetEventSearchResultsAsync(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
            GetEventSearchResultsRequest inValue = new GetEventSearchResultsRequest();
            inValue.SearchToken = SearchToken;
            inValue.MinResults = MinResults;
            inValue.MaxResults = MaxResults;
            inValue.WaitTime = WaitTime;
            return ((SearchPort)(this)).GetEventSearchResultsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindPTZPositionResponse> SearchPort.FindPTZPositionAsync(FindPTZPositionRequest request) {
            return base.Channel.FindPTZPositionAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindPTZPositionResponse> FindPTZPositionAsync(System.DateTime StartPoint, System.DateTime EndPoint, SearchScope Scope, PTZPositionFilter SearchFilter, int MaxMatches, string KeepAliveTime) {
            FindPTZPositionRequest inValue = new FindPTZPositionRequest();
            inValue.StartPoint = StartPoint;
            inValue.EndPoint = EndPoint;
            inValue.Scope = Scope;
            inValue.SearchFilter = SearchFilter;
            inValue.MaxMatches = MaxMatches;
            inValue.KeepAliveTime = KeepAliveTime;
            return ((SearchPort)(this)).FindPTZPositionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPTZPositionSearchResultsResponse> SearchPort.GetPTZPositionSearchResultsAsync(GetPTZPositionSearchResultsRequest request) {
            return base.Channel.GetPTZPositionSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPTZPositionSearchResultsResponse> GetPTZPositionSearchResultsAsync(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
            GetPTZPositionSearchResultsRequest inValue = new GetPTZPositionSearchResultsRequest();
            inValue.SearchToken = SearchToken;
            inValue.MinResults = MinResults;
            inValue.MaxResults = MaxResults;
            inValue.WaitTime = WaitTime;
            return ((SearchPort)(this)).GetPTZPositionSearchResultsAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<SearchState> GetSearchStateAsync(string SearchToken) {
            return base.Channel.GetSearchStateAsync(SearchToken);
        }
        
        public System.Threading.Tasks.Task<System.DateTime> EndSearchAsync(string SearchToken) {
            return base.Channel.EndSearchAsync(SearchToken);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindMetadataResponse> SearchPort.FindMetadataAsync(FindMetadataRequest request) {
            return base.Channel.FindMetadataAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindMetadataResponse> FindMetadataAsync(System.DateTime StartPoint, System.DateTime EndPoint, SearchScope Scope, MetadataFilter MetadataFilter, int MaxMatches, string KeepAliveTime) {
            FindMetadataRequest inValue = new FindMetadataRequest();
            inValue.StartPoint = StartPoint;
            inValue.EndPoint = EndPoint;
            inValue.Scope = Scope;
            inValue.MetadataFilter = MetadataFilter;
            inValue.MaxMatches = MaxMatches;
            inValue.KeepAliveTime = KeepAliveTime;
            return ((SearchPort)(this)).FindMetadataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetMetadataSearchResultsResponse> SearchPort.GetMetadataSearchResultsAsync(GetMetadataSearchResultsRequest request) {
            return base.Channel.GetMetadataSearchResultsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetMetadataSearchResultsResponse> GetMetadataSearchResultsAsync(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
            GetMetadataSearchResultsRequest inValue = new GetMetadataSearchResultsRequest();
            inValue.SearchToken = SearchToken;
            inValue.MinResults = MinResults;
            inValue.MaxResults = MaxResults;
            inValue.WaitTime = WaitTime;
            return ((SearchPort)(this)).GetMetadataSearchResultsAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
    }
}
#pragma warning restore 1591
