namespace Dratavo.IoT.Protocols.Stacks.Onvif.Client {
    using System.Xml.Serialization;
    using System;
    using System.Threading.Tasks;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum ClassType {
        
        /// <remarks/>
        Animal,
        
        /// <remarks/>
        Face,
        
        /// <remarks/>
        Human,
        
        /// <remarks/>
        Vehical,
        
        /// <remarks/>
        Other,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum CapabilityCategory {
        
        /// <remarks/>
        All,
        
        /// <remarks/>
        Analytics,
        
        /// <remarks/>
        Device,
        
        /// <remarks/>
        Events,
        
        /// <remarks/>
        Imaging,
        
        /// <remarks/>
        Media,
        
        /// <remarks/>
        PTZ,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum BacklightCompensationMode {
        
        /// <remarks/>
        OFF,
        
        /// <remarks/>
        ON,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/schema")]
    public enum AutoFocusMode {
        
        /// <remarks/>
        AUTO,
        
        /// <remarks/>
        MANUAL,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Dratavo.IoT.Protocols.Stacks.Onvif.Client.CreatePullPoint")]
    public interface CreatePullPoint {
        
        // CODEGEN: Generating message contract since the wrapper name (CreatePullPointRequest) of message CreatePullPointRequest does not match the default value (CreatePullPoint)
        [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.UnableToCreatePullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", Name="UnableToCreatePullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryTemperatureRuleConfig))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryRuleConfigOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.BoxTemperatureReading))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SpotTemperatureReading))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryBoxModuleConfig))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometrySpotModuleConfig))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryModuleConfigOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MotionRegionConfigOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SecurityType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ResolveMatchesType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ResolveType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ProbeMatchesType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ProbeType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ByeType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.HelloType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PolygonOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.StorageReferencePath))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ArrayOfFileProgress))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.OSDConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ProfileStatus))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.AudioClassDescriptor))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ActionEngineEventPayload))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.AnalyticsStateInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ReplayConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.GetRecordingJobsResponseItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RecordingJobStateInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.GetRecordingsResponseItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MediaAttributes))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FindMetadataResultList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FindPTZPositionResultList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FindEventResultList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FindRecordingResultList))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MetadataFilter))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PTZPositionFilter))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SearchScope))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RecordingSummary))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ReceiverStateInformation))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Receiver))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.CellLayout))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MotionExpressionConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PolylineArrayConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MessageExtension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MoveOptions20))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ImagingOptions20))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ImagingStatus20))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MoveOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FocusMove))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ImagingOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ImagingStatus))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PTZPresetTourOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PresetTour))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PTZPreset))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PTZConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.GenericEapPwdConfigurationExtension))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.CertificateGenerationParameters))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MediaUri))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MetadataConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.AudioEncoder2ConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.VideoEncoder2ConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.VideoEncoderConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Profile))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.AnyHolder))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.BaseFaultType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SubscriptionPolicyType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ProblemActionType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.NotUnderstoodType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MetadataStream))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Configuration1))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities15))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities14))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ConfigurationOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RadiometryConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Configurations))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities13))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ScheduleState))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ServiceCapabilities5))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities12))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RecordingOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities11))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities10))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities9))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities8))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Usage))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MaskOptions))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Mask))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.VideoSourceMode1))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.StartStopMulticastStreaming))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EncoderInstanceInfo))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SetConfigurationResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.GetConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MediaProfile))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ConfigurationRef))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities21))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.VideoSourceMode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities7))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.ImagingPreset))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities6))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EventBrokerConfig))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Capabilities5))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.Get))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FaultResponse))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.RecordingActionConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SMSMessage))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SMSSenderConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.SMSProviderConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FtpContent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.FtpHostConfigurations))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.PostContentConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.HttpHostConfigurations))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EMailBodyTextConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EMailAttachmentConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EMailReceiverConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.EMailServerConfiguration))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.onvif_action))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.MessageDescription))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Dratavo.IoT.Protocols.Stacks.Onvif.Client.DataEntity))]
        System.Threading.Tasks.Task<Dratavo.IoT.Protocols.Stacks.Onvif.Client.CreatePullPointResponse1> CreatePullPointAsync(Dratavo.IoT.Protocols.Stacks.Onvif.Client.CreatePullPointRequest request);
    }
}
