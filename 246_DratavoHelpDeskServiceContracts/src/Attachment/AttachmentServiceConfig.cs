/*
 * Attachment service limits, expiry spans and storage locations, each read from an
 * AttachmentServiceConfig setting. Only the two size limits and the download expiry, given in
 * milliseconds, are serialized.
 */
using System;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Configuration;

namespace Dratavo.HelpDesk.Service.Contracts.Attachment
{
    [DataContract]
    public class AttachmentServiceConfig
    {
        [DataMember(Name = "maxFileSize")]
        [ConfigurationSetting("AttachmentServiceConfig.MaxFileSize", Required = true)]
        public int MaxFileSize { get; set; }

        [DataMember(Name = "maxPreviewSize")]
        [ConfigurationSetting("AttachmentServiceConfig.MaxPreviewSize"), System.ComponentModel.DefaultValue(4)]
        public int MaxPreviewSize { get; set; }

        /// <summary>
        /// This TimeSpan is kept out of the contract, and clients see it only through
        /// DownloadExpiryMilliseconds.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.DownloadExpiryTimeSpan", Required = true)]
        public TimeSpan DownloadExpiryTimeSpan { get; set; }
        /// <summary>
        /// Computed on every read. For example, a 5 minute span gives 300000, and fractional
        /// milliseconds survive because the type is double.
        /// </summary>
        [DataMember(Name = "downloadExpiryMilliseconds")]
        public double DownloadExpiryMilliseconds => this.DownloadExpiryTimeSpan.TotalMilliseconds;

        [ConfigurationSetting("AttachmentServiceConfig.DownloadMaxExtensionTimeSpan", Required = true)]
        public TimeSpan DownloadMaxExtensionTimeSpan { get; set; }

        /// <summary>
        /// This directory, the upload directory and the download URI have no DataMember, so they
        /// stay out of the serialized contract.
        /// </summary>
        [ConfigurationSetting("AttachmentServiceConfig.DownloadStorageDirectory", Required = true)]
        public string DownloadStorageDirectory { get; set; }

        [ConfigurationSetting("AttachmentServiceConfig.UploadStorageDirectory", Required = true)]
        public string UploadStorageDirectory { get; set; }

        [ConfigurationSetting("AttachmentServiceConfig.DownloadUri", Required = true)]
        public string DownloadUri { get; set; }
    }
}
