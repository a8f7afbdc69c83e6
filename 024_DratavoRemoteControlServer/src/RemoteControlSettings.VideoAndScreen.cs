/*
 * Settings carriers for video recording and screen conversion. They are marked for DataContract
 * serialization, so every property tagged DataMember is read and written by name. The classes only
 * hold values and check no ranges, so zero or negative numbers pass through as given.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.RemoteControl.Server
{
    [DataContract]
    public class VideoRecordingSettings
    {        
        [DataMember]
        public string TemporaryStorageDirectory { get; set; }   

        [DataMember]
        public Int32 MaxDurationInSeconds { get; set; }   

        [DataMember]
        public Int32 BitrateInKbps { get; set; }    

        [DataMember]
        public Int32 FramesPerSecond { get; set; }    

        [DataMember]
        public Int32 MaxConcurrentRecordings { get; set; }    

        [DataMember]
        public Boolean RecordMouseMovement { get; set; }
        
        [DataMember]
        public Boolean RecordMouseClicks { get; set; }    

        [DataMember]
        public Boolean IncludeDeviceSkin { get; set; }    

        [DataMember]
        public Int32 MaxAgentVideoRecordingFileSize { get; set; }

        [DataMember]
        public Int32 MaxAgentRecordingDurationInSeconds { get; set; }
    }

    [DataContract]
    public class ScreenConverterSettings
    {        
        /// <summary>
        /// A plain integer with no bounds applied in this class.
        /// </summary>
        [DataMember]
        public Int32 DeltaMergeThreshold { get; set; }
    }
}
