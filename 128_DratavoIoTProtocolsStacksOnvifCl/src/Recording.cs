using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;

namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName="GetRecordings", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingsRequest {
        
        public GetRecordingsRequest() {
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName="GetRecordingsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingsResponse {
        
        [XmlElement("RecordingItem")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public GetRecordingsResponseItem[] RecordingItem;
        
        public GetRecordingsResponse() {
        }
        
        public GetRecordingsResponse(GetRecordingsResponseItem[] RecordingItem) {
            this.RecordingItem = RecordingItem;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="CreateRecordingJob", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class CreateRecordingJobRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public RecordingJobConfiguration JobConfiguration;
        
        public CreateRecordingJobRequest() {
        }
        
        public CreateRecordingJobRequest(RecordingJobConfiguration JobConfiguration) {
            this.JobConfiguration = JobConfiguration;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="CreateRecordingJobResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class CreateRecordingJobResponse {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string JobToken;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public RecordingJobConfiguration JobConfiguration;
        
        public CreateRecordingJobResponse() {
        }
        
        public CreateRecordingJobResponse(string JobToken, RecordingJobConfiguration JobConfiguration) {
            this.JobToken = JobToken;
            this.JobConfiguration = JobConfiguration;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName="GetRecordingJobs", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingJobsRequest {
        
        public GetRecordingJobsRequest() {
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [MessageContract(WrapperName="GetRecordingJobsResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingJobsResponse {
        
        [XmlElement("JobItem")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public GetRecordingJobsResponseItem[] JobItem;
        
        public GetRecordingJobsResponse() {
        }
        
        public GetRecordingJobsResponse(GetRecordingJobsResponseItem[] JobItem) {
            this.JobItem = JobItem;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="SetRecordingJobConfiguration", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class SetRecordingJobConfigurationRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string JobToken;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public RecordingJobConfiguration JobConfiguration;
        
        public SetRecordingJobConfigurationRequest() {
        }
        
        public SetRecordingJobConfigurationRequest(string JobToken, RecordingJobConfiguration JobConfiguration) {
            this.JobToken = JobToken;
            this.JobConfiguration = JobConfiguration;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="SetRecordingJobConfigurationResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class SetRecordingJobConfigurationResponse {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public RecordingJobConfiguration JobConfiguration;
        
        public SetRecordingJobConfigurationResponse() {
        }
        
        public SetRecordingJobConfigurationResponse(RecordingJobConfiguration JobConfiguration) {
            this.JobConfiguration = JobConfiguration;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="ExportRecordedData", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class ExportRecordedDataRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public System.DateTime StartPoint;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public System.DateTime EndPoint;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=2)]
        public SearchScope SearchScope;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=3)]
        public string FileFormat;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=4)]
        public StorageReferencePath StorageDestination;
        
        public ExportRecordedDataRequest() {
        }
        
        public ExportRecordedDataRequest(System.DateTime StartPoint, System.DateTime EndPoint, SearchScope SearchScope, string FileFormat, StorageReferencePath StorageDestination) {
            this.StartPoint = StartPoint;
            this.EndPoint = EndPoint;
            this.SearchScope = SearchScope;
            this.FileFormat = FileFormat;
            this.StorageDestination = StorageDestination;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="ExportRecordedDataResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class ExportRecordedDataResponse {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string OperationToken;
        
        [XmlElement("FileNames")]
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public string[] FileNames;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=2)]
        public System.Xml.XmlElement Extension;
        
        public ExportRecordedDataResponse() {
        }
        
        public ExportRecordedDataResponse(string OperationToken, string[] FileNames, System.Xml.XmlElement Extension) {
            this.OperationToken = OperationToken;
            this.FileNames = FileNames;
            this.Extension = Extension;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="StopExportRecordedData", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class StopExportRecordedDataRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string OperationToken;
        
        public StopExportRecordedDataRequest() {
        }
        
        public StopExportRecordedDataRequest(string OperationToken) {
            this.OperationToken = OperationToken;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="StopExportRecordedDataResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class StopExportRecordedDataResponse {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public float Progress;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public ArrayOfFileProgress FileProgressStatus;
        
        [MessageBodyMember(Namespace="", Order=2)]
        [XmlAnyElement]
        public System.Xml.XmlElement[] Any;
        
        public StopExportRecordedDataResponse() {
        }
        
        public StopExportRecordedDataResponse(float Progress, ArrayOfFileProgress FileProgressStatus, System.Xml.XmlElement[] Any) {
            this.Progress = Progress;
            this.FileProgressStatus = FileProgressStatus;
            this.Any = Any;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="GetExportRecordedDataState", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetExportRecordedDataStateRequest {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public string OperationToken;
        
        public GetExportRecordedDataStateRequest() {
        }
        
        public GetExportRecordedDataStateRequest(string OperationToken) {
            this.OperationToken = OperationToken;
        }
    }
    
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [DebuggerStepThrough]
    [MessageContract(WrapperName="GetExportRecordedDataStateResponse", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetExportRecordedDataStateResponse {
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=0)]
        public float Progress;
        
        [MessageBodyMember(Namespace="http://www.onvif.org/ver10/recording/wsdl", Order=1)]
        public ArrayOfFileProgress FileProgressStatus;
        
        [MessageBodyMember(Namespace="", Order=2)]
        [XmlAnyElement]
        public System.Xml.XmlElement[] Any;
        
        public GetExportRecordedDataStateResponse() {
        }
        
        public GetExportRecordedDataStateResponse(float Progress, ArrayOfFileProgress FileProgressStatus, System.Xml.XmlElement[] Any) {
            this.Progress = Progress;
            this.FileProgressStatus = FileProgressStatus;
            this.Any = Any;
        }
    }
    
}
