namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    using System;
    using System.CodeDom.Compiler;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/schedule/wsdl", ConfigurationName="Dratavo.IoT.Protocols.Stacks.Onvif.Client.SchedulePort")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryTemperatureRuleConfig))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryRuleConfigOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BoxTemperatureReading))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SpotTemperatureReading))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryBoxModuleConfig))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometrySpotModuleConfig))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryModuleConfigOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MotionRegionConfigOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SecurityType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResolveMatchesType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ResolveType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ProbeMatchesType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ProbeType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ByeType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HelloType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PolygonOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(StorageReferencePath))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfFileProgress))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OSDConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ProfileStatus))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AudioClassDescriptor))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ActionEngineEventPayload))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AnalyticsStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ReplayConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetRecordingJobsResponseItem))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordingJobStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetRecordingsResponseItem))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MediaAttributes))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FindMetadataResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FindPTZPositionResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FindEventResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FindRecordingResultList))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MetadataFilter))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PTZPositionFilter))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SearchScope))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordingSummary))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ReceiverStateInformation))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Receiver))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CellLayout))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MotionExpressionConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PolylineArrayConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageExtension))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MoveOptions20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ImagingOptions20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ImagingStatus20))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MoveOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FocusMove))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ImagingOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ImagingStatus))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PTZPresetTourOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PresetTour))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PTZPreset))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PTZConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(GenericEapPwdConfigurationExtension))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(CertificateGenerationParameters))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MediaUri))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MetadataConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AudioEncoder2ConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VideoEncoder2ConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VideoEncoderConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Profile))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AnyHolder))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseFaultType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SubscriptionPolicyType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ProblemActionType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(NotUnderstoodType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MetadataStream))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Configuration1))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities15))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities14))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RadiometryConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Configurations))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities13))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ScheduleState))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ServiceCapabilities5))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities12))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordingOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities11))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities10))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities9))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities8))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Usage))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MaskOptions))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Mask))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VideoSourceMode1))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(StartStopMulticastStreaming))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EncoderInstanceInfo))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SetConfigurationResponse))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(GetConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MediaProfile))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationRef))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities21))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VideoSourceMode))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities7))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ImagingPreset))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities6))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventBrokerConfig))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Capabilities5))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Get))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FaultResponse))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(RecordingActionConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SMSMessage))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SMSSenderConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SMSProviderConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FtpContent))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FtpHostConfigurations))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PostContentConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HttpHostConfigurations))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EMailBodyTextConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EMailAttachmentConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EMailReceiverConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EMailServerConfiguration))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(onvif_action))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
    public interface SchedulePort {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetServiceCapabilities", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        System.Threading.Tasks.Task<ServiceCapabilities5> GetServiceCapabilitiesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetScheduleState", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="ScheduleState")]
        System.Threading.Tasks.Task<ScheduleState> GetScheduleStateAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetScheduleInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScheduleInfoResponse> GetScheduleInfoAsync(GetScheduleInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetScheduleInfoList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScheduleInfoListResponse> GetScheduleInfoListAsync(GetScheduleInfoListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetSchedules", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSchedulesResponse> GetSchedulesAsync(GetSchedulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetScheduleList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScheduleListResponse> GetScheduleListAsync(GetScheduleListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/CreateSchedule", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        System.Threading.Tasks.Task<string> CreateScheduleAsync(Schedule Schedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/SetSchedule", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task SetScheduleAsync(Schedule Schedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/ModifySchedule", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task ModifyScheduleAsync(Schedule Schedule);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/DeleteSchedule", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task DeleteScheduleAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetSpecialDayGroupInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSpecialDayGroupInfoResponse> GetSpecialDayGroupInfoAsync(GetSpecialDayGroupInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetSpecialDayGroupInfoList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSpecialDayGroupInfoListResponse> GetSpecialDayGroupInfoListAsync(GetSpecialDayGroupInfoListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetSpecialDayGroups", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSpecialDayGroupsResponse> GetSpecialDayGroupsAsync(GetSpecialDayGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/GetSpecialDayGroupList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSpecialDayGroupListResponse> GetSpecialDayGroupListAsync(GetSpecialDayGroupListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/CreateSpecialDayGroup", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        System.Threading.Tasks.Task<string> CreateSpecialDayGroupAsync(SpecialDayGroup SpecialDayGroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/SetSpecialDayGroup", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task SetSpecialDayGroupAsync(SpecialDayGroup SpecialDayGroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/ModifySpecialDayGroup", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task ModifySpecialDayGroupAsync(SpecialDayGroup SpecialDayGroup);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/schedule/wsdl/DeleteSpecialDayGroup", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task DeleteSpecialDayGroupAsync(string Token);
    }
}
