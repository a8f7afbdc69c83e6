/*
 * Video recording settings for the remote control service: each public property carries a
 * ConfigurationSetting attribute naming its configuration key, and the class holds no logic of its
 * own.
 */
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.RemoteControl.Models
{
    public class VideoRecordingConfig
    {
        /// <summary>
        /// Each key string repeats its property name with the class name as a prefix.
        /// </summary>
        [ConfigurationSetting("VideoRecordingConfig.TemporaryStorageDirectory")]
        public string TemporaryStorageDirectory { get; set; }

        [ConfigurationSetting("VideoRecordingConfig.MaxDurationInSeconds")]
        public int MaxDurationInSeconds { get; set; }

        [ConfigurationSetting("VideoRecordingConfig.BitrateInKbps")]
        public int BitrateInKbps { get; set; }

        [ConfigurationSetting("VideoRecordingConfig.FramesPerSecond")]
        public int FramesPerSecond { get; set; }

        [ConfigurationSetting("VideoRecordingConfig.MaxConcurrentRecordings")]
        public int MaxConcurrentRecordings { get; set; }

        [ConfigurationSetting("VideoRecordingConfig.CleanupIntervalHours")]
        public int CleanupIntervalHours { get; set; }

	/// <summary>
	/// This is a double, unlike the int settings above, so a fractional value such as 0.5 days can
	/// be held.
	/// </summary>
	[ConfigurationSetting("VideoRecordingConfig.StandaloneVideoExpiryDays")]
	public double StandaloneVideoExpiryDays {get; set;}
    }
}
